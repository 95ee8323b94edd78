/*
 * Sets up each car object when it is created over the network or loaded on a restart, and
 * recolours cars that belong to other peers. On the owning peer, OnNetworkInstantiate points the
 * main camera and the radar at the car and sends the chosen model and colour indices through the
 * ChangeColor RPC. On other peers the copy is renamed "CarRemote" and loses user input.
 * ChangeColor blends the colour into a model texture through that model's mask.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class CarNetworkInit : MonoBehaviour
{
	public virtual void OnNetworkInstantiate(NetworkMessageInfo msg)
	{
		if (this.networkView.isMine)
		{
			// The owner's camera and the radar's own-car slot both track this instance.
			Camera.main.SendMessage("SetTarget", this.transform);
			GUIRadar.mycar = this.transform;
			// The component looked up by this name is disabled on the owner and enabled on remote
			// copies, so only cars this peer does not own run it.
			this.GetComponent("NetworkRigidbody").active = false;
			// Sends the model and colour indices to every other peer, and each of them runs
			// ChangeColor below with these values.
			this.networkView.RPC("ChangeColor", RPCMode.Others, GUISettingss.selectCar, GUISettingss.selectedColor);
		}
		else
		{
			// ChangeColor finds the remote car with GameObject.Find("CarRemote"), so this name
			// must stay in step with that lookup.
			this.name = "CarRemote";
			((Car)this.GetComponent(typeof(Car))).SetEnableUserInput(false);
			this.GetComponent("NetworkRigidbody").active = true;
			GUIRadar.othercar = this.transform;
		}
	}

	public virtual void Start()
	{
		// Reacts only on a restart outside the Splash level: it claims the camera and radar, marks
		// the game started and clears the loading flag.
		if (Application.loadedLevelName != "Splash" && GUINavegation.gamestate == "RESTART")
		{
			Camera.main.SendMessage("SetTarget", this.transform);
			GUIRadar.mycar = this.transform;
			GUINavegation.gamestate = "STARTED";
			GUINavegation.loading = false;
		}
	}

	[RPC]
	public virtual IEnumerator ChangeColor(int tCar, int tColor)
	{
		// An RPC with a model index outside the shared arrays, or a colour index of 8 or above or
		// past the colour list, does nothing.
		if (tColor >= 0 && tColor < 8 && tColor < CarSpawnPrefab.theColors.Length && tCar >= 0 && tCar < CarSpawnPrefab.carTextures.Length && tCar < CarSpawnPrefab.masks.Length)
		{
			Texture2D carTexture = CarSpawnPrefab.carTextures[tCar];
			Texture2D mask = CarSpawnPrefab.masks[tCar];
			Color theColor = CarSpawnPrefab.theColors[tColor];
			int w = carTexture.width;
			int h = carTexture.height;
			Color[] theMask = mask.GetPixels(0);
			// If the remote model differs from the local one, its shared texture is recoloured in
			// place. Otherwise that texture is also the local car's, so a copy is painted instead.
			if (GUISettingss.selectCar != tCar)
			{
				Color[] theText = carTexture.GetPixels(0);
				for (int i = 0; i < w; i++)
				{
					for (int j = 0; j < h; j++)
					{
						// Per channel the result is texel*mask + colour*(1-mask), clamped to 0..1.
						// Mask 1 keeps the texel and mask 0 gives the chosen colour; for example
						// texel 0.8, mask 0.25 and colour 0.4 give 0.2 + 0.3 = 0.5.
						theText[i * w + j].r = Mathf.Clamp(theText[i * w + j].r * theMask[i * w + j].r + theColor.r * (1f - theMask[i * w + j].r), 0f, 1f);
						theText[i * w + j].g = Mathf.Clamp(theText[i * w + j].g * theMask[i * w + j].g + theColor.g * (1f - theMask[i * w + j].g), 0f, 1f);
						theText[i * w + j].b = Mathf.Clamp(theText[i * w + j].b * theMask[i * w + j].b + theColor.b * (1f - theMask[i * w + j].b), 0f, 1f);
					}
				}
				carTexture.SetPixels(theText, 0);
				// Apply uploads the edited pixels; without it the SetPixels change is not shown.
				carTexture.Apply();
			}
			else
			{
				GameObject remoteCar = GameObject.Find("CarRemote");
				// The RPC can arrive before the remote car exists, so the search is repeated every
				// frame until the car is found, with no time limit.
				while (!remoteCar)
				{
					yield return null;
					remoteCar = GameObject.Find("CarRemote");
				}
				Transform carroceria = remoteCar.transform.Find("Carroceria");
				if (carroceria)
				{
					// The copy, seeded from the model texture, is set on the remote car's material
					// before blending, so the blend writes only to this copy.
					Texture2D NewText = new Texture2D(512, 512);
					NewText.SetPixels(CarSpawnPrefab.carTextures[tCar].GetPixels(0), 0);
					NewText.Apply();
					// Reading .material gives this renderer its own material instance, so the
					// texture swap does not reach other renderers sharing that material.
					MeshRenderer meshRend = (MeshRenderer)carroceria.GetComponentInChildren(typeof(MeshRenderer));
					meshRend.material.mainTexture = NewText;
					Color[] theText = NewText.GetPixels(0);
					for (int i = 0; i < w; i++)
					{
						for (int j = 0; j < h; j++)
						{
							theText[i * w + j].r = Mathf.Clamp(theText[i * w + j].r * theMask[i * w + j].r + theColor.r * (1f - theMask[i * w + j].r), 0f, 1f);
							theText[i * w + j].g = Mathf.Clamp(theText[i * w + j].g * theMask[i * w + j].g + theColor.g * (1f - theMask[i * w + j].g), 0f, 1f);
							theText[i * w + j].b = Mathf.Clamp(theText[i * w + j].b * theMask[i * w + j].b + theColor.b * (1f - theMask[i * w + j].b), 0f, 1f);
						}
					}
					NewText.SetPixels(theText, 0);
					NewText.Apply();
				}
			}
		}
	}

	public virtual void Main()
	{
	}
}
