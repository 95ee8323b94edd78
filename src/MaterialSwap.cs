/*
 * Tints a shared smoke material white, brown or dark brown on request. Other code sets one of the
 * static change flags, and Update calls the matching setter. The setter applies the tint only if
 * it is not already current and then clears its flag. Start copies the inspector colours into
 * static fields and clears every flag and state.
 */
using System;
using UnityEngine;

[Serializable]
public class MaterialSwap : MonoBehaviour
{
	public Material smokeMaterial;

	public Color brownc;

	public Color whitec;

	public Color darkbrownc;

	[NonSerialized]
	public static Color browncolor;

	[NonSerialized]
	public static Color whitecolor;

	[NonSerialized]
	public static Color darkbrowncolor;

	[NonSerialized]
	public static bool changetowhite;

	[NonSerialized]
	public static bool changetobrown;

	[NonSerialized]
	public static bool changetodarkbrown;

	/// <summary>
	/// Records the current tint so that repeated requests skip SetColor. All three start false, so
	/// the first request of any colour is applied.
	/// </summary>
	private bool iswhite;

	private bool isbrown;

	private bool isdarkbrown;

	public virtual void Start()
	{
		this.iswhite = false;
		this.isbrown = false;
		this.isdarkbrown = false;
		MaterialSwap.changetowhite = false;
		MaterialSwap.changetobrown = false;
		MaterialSwap.changetodarkbrown = false;
		MaterialSwap.browncolor = this.brownc;
		MaterialSwap.whitecolor = this.whitec;
		MaterialSwap.darkbrowncolor = this.darkbrownc;
	}

	/// <summary>
	/// Serves the change requests that other scripts raise.
	/// </summary>
	public virtual void Update()
	{
		// When several flags are set in one frame, all three setters run in this order and dark
		// brown is the tint that remains.
		if (MaterialSwap.changetowhite) this.SetWhite();
		if (MaterialSwap.changetobrown) this.SetBrown();
		if (MaterialSwap.changetodarkbrown) this.SetDarkBrown();
	}

	public virtual void SetWhite()
	{
		if (!this.iswhite)
		{
			// SetColor changes this material object, so every renderer sharing it changes tint.
			this.smokeMaterial.SetColor("_TintColor", this.whitec);
			this.iswhite = true;
			this.isbrown = false;
			this.isdarkbrown = false;
		}
		MaterialSwap.changetowhite = false;
	}

	public virtual void SetBrown()
	{
		if (!this.isbrown)
		{
			this.smokeMaterial.SetColor("_TintColor", this.brownc);
			this.iswhite = false;
			this.isbrown = true;
			this.isdarkbrown = false;
		}
		MaterialSwap.changetobrown = false;
	}

	public virtual void SetDarkBrown()
	{
		if (!this.isdarkbrown)
		{
			this.smokeMaterial.SetColor("_TintColor", this.darkbrownc);
			this.iswhite = false;
			this.isbrown = false;
			this.isdarkbrown = true;
		}
		MaterialSwap.changetodarkbrown = false;
	}

	public virtual void Main()
	{
	}
}
