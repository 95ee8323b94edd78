using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void CarArrowsStepSelectCarAndWrapAtBothEnds()
	{
		Play.Start();
		Host.Press("CarPrevious");
		Assert.Equal(GUISettingss.Car.Length - 1, GUISettingss.selectCar);
		Assert.Equal("arrow click", Play.Find("CarPrevious").renderer.sharedMaterial.mainTexture.name);
		Host.Step();
		Assert.Equal("arrow normal", Play.Find("CarPrevious").renderer.sharedMaterial.mainTexture.name);
		Host.Press("CarNext");
		Assert.Equal(0, GUISettingss.selectCar);
	}
}
