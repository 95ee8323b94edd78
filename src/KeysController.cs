/*
 * Hover highlight for an on-screen key. Entering switches the key and its border to the hover
 * textures and shows this key's description in the shared text mesh. Leaving restores the normal
 * textures and the generic text.
 */
using System;
using UnityEngine;

[Serializable]
public class KeysController : MonoBehaviour
{
	public Texture2D normalText;

	public Texture2D overText;

	public Texture2D normalTextBorder;

	public Texture2D overTextBorder;

	public Renderer borderButton;

	public TextMesh textMesh;

	public string description;

	public string genericDesc;

	/// <summary>
	/// Resets both textures each time the key comes into view, so a key that left the view while
	/// highlighted shows as normal again.
	/// </summary>
	public virtual void OnBecameVisible()
	{
		this.renderer.material.SetTexture("_MainTex", this.normalText);
		this.borderButton.material.SetTexture("_MainTex", this.normalTextBorder);
	}

	public virtual void OnMouseEnter()
	{
		this.renderer.material.SetTexture("_MainTex", this.overText);
		this.borderButton.material.SetTexture("_MainTex", this.overTextBorder);
		this.textMesh.text = this.description;
	}

	public virtual void OnMouseExit()
	{
		this.renderer.material.SetTexture("_MainTex", this.normalText);
		this.borderButton.material.SetTexture("_MainTex", this.normalTextBorder);
		this.textMesh.text = this.genericDesc;
	}

	public virtual void Main()
	{
	}
}
