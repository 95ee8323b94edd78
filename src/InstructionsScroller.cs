/*
 * A clickable arrow that turns a cylinder about its Y axis. Pressing it starts the rotation
 * coroutine and shows the pressed texture, and releasing it restores the normal texture.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Arrow button that turns the cylinder one degree per unit of addition.
/// </summary>
[Serializable]
public class InstructionsScroller : MonoBehaviour
{
	public int addition;

	public Texture2D normalText;

	public Texture2D overText;

	public Texture2D clickText;

	private bool isnormal;

	public Transform cilinder;

	public InstructionsScroller()
	{
		this.isnormal = true;
	}

	public virtual void OnMouseOver()
	{
	}

	public virtual void OnMouseUp()
	{
		if (!this.isnormal)
		{
			this.renderer.material.SetTexture("_MainTex", this.normalText);
			this.isnormal = true;
		}
	}

	public virtual void OnMouseEnter()
	{
	}

	public virtual void OnMouseExit()
	{
	}

	public virtual void OnMouseDown()
	{
		// A new press is ignored until the mouse is released, and also while the game is quitting;
		// releasing does not stop a rotation already running.
		if (this.isnormal && !GUINavegation.quitting)
		{
			this.StartCoroutine_Auto(this.RotateCylinder());
			this.renderer.material.SetTexture("_MainTex", this.clickText);
			this.isnormal = false;
		}
	}

	/// <summary>
	/// Positive addition rotates +1 degree per step and negative addition -1 degree per step, with
	/// a short wait between steps. For example addition -3 gives three steps of -1 degree, and 0
	/// does nothing.
	/// </summary>
	public virtual IEnumerator RotateCylinder()
	{
		if (this.addition > 0)
		{
			int n = 0;
			while (n < this.addition)
			{
				this.cilinder.Rotate(0f, 1f, 0f);
				yield return new WaitForSeconds(0.001f);
				n++;
			}
			yield break;
		}
		int m = 0;
		while (m > this.addition)
		{
			this.cilinder.Rotate(0f, -1f, 0f);
			yield return new WaitForSeconds(0.001f);
			m--;
		}
	}

	public virtual void Main()
	{
	}
}
