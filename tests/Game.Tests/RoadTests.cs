/*
 * Tests the road tool on the Randomized level. Helpers start the level, build textures with flat
 * colours or vertical road stripes, and run the splat coroutine to completion. The tests then read
 * single pixels or decoded PNG bytes. Several tests reset shared statics such as
 * ModifyTerrain.splatready or track.opacityLevel before relying on them, because those values
 * outlive one call.
 */
using System.Collections;
using System.IO;
using System.Linq;
using StbImageSharp;
using UnityEngine;
using Xunit;

public class RoadTests
{
	/// <summary>
	/// Cleared is opaque black, the value the widened map holds near the road but off it. Soil has
	/// zero alpha, so any alpha read back from the splatmap was written by the road step.
	/// </summary>
	static readonly Color Cleared = new Color(0, 0, 0, 1), Soil = new Color(0.5f, 0.25f, 0.125f, 0);

	/// <summary>The Randomized level's road tool (terrain with track, roadMap, blur; render camera and meshes) after its first frame, with no backup yet.</summary>
	static roadMap Tool(int splatSize = 0)
	{
		// Nulling splatmapOrig leaves the tool with no backup. An optional splatSize replaces the
		// splatmap with a square Soil field of that size.
		Play.Start("Randomized On-Road", 0, 0, 0);
		roadMap r = (roadMap)Play.Find("Terrain").GetComponent("roadMap");
		r.splatmapOrig = null;
		if (splatSize > 0) r.splatmap = Fill(splatSize, splatSize, Soil);
		return r;
	}

	static Texture2D Fill(int w, int h, Color c) { Texture2D t = new Texture2D(w, h); t.SetPixels(Enumerable.Repeat(c, w * h).ToArray()); return t; }

	/// <summary>A black road stripe of the given alpha on columns from..from+width-1 of a field (alpha 0).</summary>
	static Texture2D Stripe(int w, int h, int from, int width, float road = 1)
	{
		Texture2D t = Fill(w, h, Color.clear);
		for (int y = 0; y < h; y++) for (int x = from; x < from + width; x++) t.SetPixel(x, y, new Color(0, 0, 0, road));
		return t;
	}

	static Texture2D Wide(int expand, int smooth, Texture2D road, roadMap r)
	{
		track.myTexture = road;
		ModifyTerrain.splatready = false;
		// Calling MoveNext until it returns false runs the whole coroutine synchronously, with no
		// frames in between. Resetting splatready first means the assertion proves this run set
		// it.
		for (IEnumerator e = r.HandleSplatMap(expand, smooth, true); e.MoveNext();) { }
		Assert.True(ModifyTerrain.splatready);
		return ModifyTerrain.widesplatmap;
	}

	/// <summary>
	/// The failure message names the coordinates and the actual colour.
	/// </summary>
	static void Px(Color expected, Texture2D t, int x, int y) { Assert.True(expected == t.GetPixel(x, y), x + "," + y + ": " + t.GetPixel(x, y) + " not " + expected); }

	static ImageResult Png(string path, int w, int h)
	{
		// Decoding forces RGBA, so Data holds four bytes per pixel, row by row, and byte 3 is the
		// first pixel's alpha.
		ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
		Assert.Equal(new[] { w, h }, new[] { png.Width, png.Height });
		return png;
	}

	static string Temp(string name) { return Path.Combine(Path.GetTempPath(), "road-test-" + name); }

	[Fact]
	public void HandleSplatMapLeavesTheWidenedSmoothedRoadClearedAwayFromItAndAlwaysSetsSplatready()
	{
		roadMap r = Tool();
		// Even with no splatmap, the coroutine must still end with splatready set.
		r.splatmap = null;
		Wide(4, 4, Stripe(160, 160, 60, 8), r);
		r.splatmap = Fill(160, 160, Soil);
		Texture2D m = Wide(4, 4, Stripe(160, 160, 60, 8), r);
		// The stripe covers columns 60..67, and expand 4 widens it to 56..71. Smooth 4 then
		// averages over 9 columns. At x=56 the window 52..60 holds 5 road columns, giving 5/9. At
		// x=52 the window 48..56 holds one, giving 1/9.
		Px(new Color(0, 0, 0, 1), m, 64, 80);
		Px(new Color(0, 0, 0, 5f / 9), m, 56, 80);
		Px(new Color(0, 0, 0, 1f / 9), m, 52, 80);
		Px(Cleared, m, 105, 80);
		Px(Color.clear, m, 120, 80);
		Px(Color.clear, m, 105, 20);
		m = Wide(4, 4, Stripe(160, 320, 60, 8), r);
		// The output takes its size from the 160 splatmap, not from the 320-tall road texture.
		Assert.Equal(new[] { 160, 160 }, new[] { m.width, m.height });
		Px(new Color(0, 0, 0, 1), m, 64, 80);
		Px(Cleared, m, 105, 80);
		r.splatmap.SetPixel(64, 80, Color.red);
		ModifyTerrain.splatready = false;
		// With false, the existing widesplatmap object is reused, and the painted-over splatmap
		// pixel goes back to the road-applied value.
		for (IEnumerator e = r.HandleSplatMap(4, 4, false); e.MoveNext();) { }
		Assert.True(ModifyTerrain.splatready);
		Assert.Same(m, ModifyTerrain.widesplatmap);
		Px(new Color(0.5f, 0.25f, 0.125f, 0.125f), r.splatmap, 64, 80);
	}

	[Fact]
	public void ExpandAndSmoothWorkOverTheirWidthsAndANegativeWidthSkipsItsStep()
	{
		roadMap r = Tool(128);
		Texture2D m = Wide(3, 0, Stripe(128, 128, 60, 8), r);
		// Expand 3 turns columns 60..67 into 57..70.
		Assert.Equal(new[] { 0f, 1, 1, 0 }, new[] { 56, 57, 70, 71 }.Select(x => m.GetPixel(x, 64).a));
		m = Wide(0, 2, Stripe(128, 128, 60, 8), r);
		// Smooth 2 uses a 5-wide window. At x=58 (56..60) one road column gives 0.2. At x=60
		// (58..62) three give 0.6.
		Assert.Equal(new[] { 0f, 0.2f, 0.6f, 1 }, new[] { 57, 58, 60, 62 }.Select(x => m.GetPixel(x, 64).a));
		m = Wide(-3, 0, Stripe(128, 128, 60, 8), r);
		// A negative expand leaves the stripe at 60..67.
		Assert.Equal(new[] { 0f, 1, 1, 0 }, new[] { 59, 60, 67, 68 }.Select(x => m.GetPixel(x, 64).a));
		m = Wide(0, -1, Stripe(128, 128, 60, 8), r);
		// A negative smooth hands back the tempSplatMap1 buffer itself.
		Assert.Same(r.tempSplatMap1, m);
		Assert.Equal(new[] { 0f, 1, 1, 0 }, new[] { 29, 30, 97, 98 }.Select(x => m.GetPixel(x, 64).a));
	}

	[Fact]
	public void OnlyPixelsUnderHalfRoadInTheWideExpansionAreCleared()
	{
		roadMap r = Tool(128);
		// Alpha exactly 0.5 survives the clearing, while 0.49 is cleared at the centre but kept at
		// column 20.
		Px(new Color(0, 0, 0, 0.5f), Wide(0, 0, Stripe(128, 128, 0, 128, 0.5f), r), 64, 64);
		Texture2D m = Wide(0, 0, Stripe(128, 128, 0, 128, 0.49f), r);
		Px(Cleared, m, 64, 64);
		Px(new Color(0, 0, 0, 0.49f), m, 20, 64);
	}

	[Fact]
	public void RoadMapSnapshotIsSquareAtTheAskedSizeAndStoredWithBlackCorners()
	{
		roadMap r = Tool();
		track.myTexture = Stripe(160, 128, 60, 40);
		string path = Temp("snapshot.png");
		// A 160x128 source yields a 64x64 square, and the road material is put back afterwards.
		r.HandleRoadMap(64, path);
		Texture2D m = r.tempSplatMap2;
		Assert.Equal(new[] { 64, 64 }, new[] { m.width, m.height });
		Px(new Color(0, 0, 0, 1), m, 32, 30);
		Px(Color.clear, m, 10, 30);
		Assert.Same(((track)r.GetComponent("track")).roadMaterial, track.road.renderer.sharedMaterial);
		byte[] data = Png(path, 64, 64).Data;
		// The four corner pixels are stored as opaque black, while pixel 1 keeps alpha 0.
		foreach (int i in new[] { 0, 63, 64 * 63, 64 * 64 - 1 }) Assert.Equal(new byte[] { 0, 0, 0, 255 }, data.Skip(i * 4).Take(4));
		Assert.Equal(0, data[1 * 4 + 3]);
		File.Delete(path);
	}

	[Fact]
	public void SnapshotAlphaIsWhatTheColourLeavesSnappedBelowAFifthAndAboveThreeQuarters()
	{
		roadMap r = Tool();
		float[] reds = { 0.875f, 0.5f, 0.25f, 0.125f };
		Texture2D t = new Texture2D(4, 1);
		for (int x = 0; x < 4; x++) t.SetPixel(x, 0, new Color(reds[x], 0, 0, 1));
		Texture2D m = r.MakePower2("", t, t, 8, false);
		// Alpha is 1 minus red, snapped. For example, red 0.875 leaves 0.125, which is below 0.2,
		// so it becomes 0. Red 0.125 leaves 0.875, which is above 0.75, so it becomes 1.
		Assert.Equal(new[] { 0f, 0.5f, 0.75f, 1 }, Enumerable.Range(0, 4).Select(x => m.GetPixel(x * 2, 5).a));
		Px(new Color(0, 0, 0, 0.5f), m, 2, 5);
		// With true, the pixel keeps its source colour.
		Px(new Color(0.5f, 0, 0, 1), r.MakePower2("", t, t, 8, true), 2, 5);
	}

	[Fact]
	public void InitMergeApplyAndRestoreGiveTheStatedPixels()
	{
		roadMap r = Tool();
		Texture2D soil = Fill(128, 128, Soil);
		r.InitSplatMap(soil, false);
		Px(Soil, r.splatmap, 5, 5);
		r.InitSplatMap(soil, true);
		// Initialising with true copies the texture and forces alpha to 1, and the source stays
		// unchanged.
		Assert.NotSame(soil, r.splatmap);
		Px(new Color(0.5f, 0.25f, 0.125f, 1), r.splatmap, 5, 5);
		Px(Soil, soil, 5, 5);
		r.tempSplatMap2 = Stripe(128, 128, 60, 8);
		r.ApplySplatMap();
		Px(new Color(0.5f, 0.25f, 0.125f, 0.125f), r.splatmap, 5, 5);
		r.splatmapOrig = soil;
		track tool = (track)r.GetComponent("track");
		tool.splatmap = Fill(128, 128, Color.red);
		track.opacityLevel = 0.5f;
		r.MergeSplatMaps();
		// opacityLevel is static, so it is reset to stop it leaking into later tests.
		track.opacityLevel = 1;
		Px(new Color(0.25f, 0.125f, 0.0625f, 0.5625f), tool.splatmap, 64, 5);
		Px(new Color(0.5f, 0.25f, 0.125f, 0.125f), tool.splatmap, 10, 5);
		r.splatmap.SetPixel(64, 5, Color.red);
		// Restore brings back the merged value over the red pixel.
		r.Restore();
		Px(new Color(0.5f, 0.25f, 0.125f, 0.125f), r.splatmap, 64, 5);
	}

	[Fact]
	public void ExportSaveAndImportMoveMapsAtTheTerrainSplatSize()
	{
		roadMap r = Tool();
		r.InitSplatMap(Fill(128, 128, Soil), true);
		((track)r.gameObject.AddComponent(typeof(er3dSplatmap))).splatmap = Fill(64, 64, Soil);
		r.ExportMap(Temp("export.png"));
		// The export is written at 128, the terrain splat size, with opaque alpha.
		Assert.Equal(255, Png(Temp("export.png"), 128, 128).Data[3]);
		r.tempSplatMap2 = Stripe(64, 64, 20, 8);
		r.SaveRoadSplatmap(Temp("road.png"));
		Png(Temp("road.png"), 128, 128);
		r.SaveTex(Stripe(96, 32, 10, 8));
		// SaveTex writes testtex.png into the working directory at the texture's own size.
		Png("testtex.png", 96, 32);
		File.Delete("testtex.png");
		((track)r.gameObject.AddComponent(typeof(importTerrain))).splatText = Fill(32, 32, new Color(0.5f, 0.25f, 0.125f, 0.9f));
		r.ImportSplatMap();
		Texture2D a = ((track)r.GetComponent("track")).splatmap;
		Assert.Equal(new[] { 32, 32 }, new[] { a.width, a.height });
		// An imported 32x32 map goes to the track component, while the tool's own splatmap keeps
		// alpha 1.
		Px(new Color(0.5f, 0.25f, 0.125f, 0.125f), a, 31, 31);
		Px(new Color(0.5f, 0.25f, 0.125f, 1), r.splatmap, 31, 31);
		File.Delete(Temp("export.png"));
		File.Delete(Temp("road.png"));
	}

	[Fact]
	public void ResetTiltingChangeCopiesTheCommittedTilts()
	{
		KeyNode node = new KeyNode { leftTilting = 3, rightTilting = -2, leftTiltingChange = 9, rightTiltingChange = 9 };
		// The change fields take the committed tilt values.
		node.ResetTiltingChange();
		Assert.Equal(new[] { 3f, -2 }, new[] { node.leftTiltingChange, node.rightTiltingChange });
	}

	[Fact]
	public void RandomizedRaceSpawnsTheCarOnceTheIslandIsReadyAndItsWheelsReadTheMergedMap()
	{
		Play.Start("Randomized On-Road", 0, 0, 0);
		Assert.False(ModifyTerrain.islandcreated);
		Assert.Null(Play.Find("Car"));
		// The car appears only after the island has been created.
		Assert.True(Play.Until(() => Play.Find("Car") != null, 2));
		Assert.True(ModifyTerrain.islandcreated);
		Assert.Same(((track)Play.Find("Terrain").GetComponent("track")).splatmap, Wheel.splatMap);
		Car car = (Car)Play.Find("Car").GetComponent(typeof(Car));
		// A spot at z=80 reads as off-road, and one at z=60 reads as on-road.
		car.transform.position = new Vector3(110, 0.5f, 80);
		Assert.True(Play.Until(() => car.offRoad, 1));
		car.transform.position = new Vector3(110, 0.5f, 60);
		Assert.True(Play.Until(() => !car.offRoad, 1));
	}
}
