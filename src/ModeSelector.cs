/*
 * A 3D button for choosing a game mode. Clicking it writes myNumber to GUISettingss.selectionMode,
 * and Update shows the active texture on the button whose number matches. isnormal records whether
 * the normal texture is showing, and isover whether the cursor is on the button. Hover and click
 * are ignored while settings are disabled or the game is quitting.
 */
using System;
using UnityEngine;

[Serializable]
public class ModeSelector : MonoBehaviour
{
	public int myNumber;

	public Texture2D normalText;

	public Texture2D overText;

	public Texture2D clickText;

	public Texture2D activeText;

	private bool isnormal;

	private bool isover;

	public ModeSelector()
	{
		this.isnormal = true;
	}

	public virtual void OnMouseOver()
	{
		if (this.isnormal && !GUISettingss.disabled && !GUINavegation.quitting)
		{
			this.renderer.material.SetTexture("_MainTex", this.overText);
			this.isnormal = false;
			this.isover = true;
		}
	}

	public virtual void OnMouseUp()
	{
		if (!GUISettingss.disabled && !this.isnormal)
		{
			this.renderer.material.SetTexture("_MainTex", this.normalText);
			this.isnormal = true;
		}
	}

	public virtual void OnMouseEnter()
	{
		if (!GUISettingss.disabled && !GUINavegation.quitting)
		{
			this.renderer.material.SetTexture("_MainTex", this.overText);
			this.isnormal = false;
			this.isover = true;
		}
	}

	public virtual void OnMouseExit()
	{
		this.renderer.material.SetTexture("_MainTex", this.normalText);
		this.isnormal = true;
		this.isover = false;
	}

	public virtual void OnMouseDown()
	{
		// In the OSX editor a click is accepted even when the button is not in its normal state.
		if (!GUISettingss.disabled && !GUINavegation.quitting && (this.isnormal || Application.platform == RuntimePlatform.OSXEditor))
		{
			GUISettingss.selectionMode = this.myNumber;
			this.renderer.material.SetTexture("_MainTex", this.clickText);
			this.isnormal = false;
		}
	}

	public virtual void Update()
	{
		// Switches to the active texture only from the normal state, so a hover or click texture
		// is not overwritten while it shows.
		if (GUISettingss.selectionMode == this.myNumber && this.isnormal)
		{
			this.renderer.material.SetTexture("_MainTex", this.activeText);
			this.isnormal = false;
		}
		// Once another button holds the mode, the normal texture returns unless the cursor is over
		// this button.
		if (GUISettingss.selectionMode != this.myNumber && !this.isover)
		{
			this.renderer.material.SetTexture("_MainTex", this.normalText);
			this.isnormal = true;
		}
	}

	public virtual void Main()
	{
	}
}
