/*
 * Spawns the local player's car, and in selectionMode 1 a computer car, at this object's position,
 * and recolours the player's model texture. Awake on the first instance copies the inspector
 * textures, masks and colours into static arrays, which both ChangeColor methods read. Cars come
 * from three paths: OnNetworkLoadedLevel for networked games, a coroutine that Start launches on a
 * restart, and Update once the island exists. The static flags carcreated and altcreated, reset in
 * Start, stop Update from spawning again.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class CarSpawnPrefab : MonoBehaviour
{
	public Transform[] playerPrefab;

	public Transform[] computerPrefab;

	[NonSerialized]
	public static bool carcreated;

	public Texture2D splatMap;

	/// <summary>
	/// The sideways gap in local units between the two starting places. The host or player uses
	/// this position, and the client or computer car is offset to the left by this amount.
	/// </summary>
	public float dist;

	[NonSerialized]
	public static bool altcreated;

	[NonSerialized]
	public static Texture2D[] carTextures;

	[NonSerialized]
	public static Texture2D[] masks;

	[NonSerialized]
	public static Color[] theColors;

	[NonSerialized]
	public static bool firstrun = true;

	public Texture2D[] carTexturesList;

	public Texture2D[] masksList;

	public Color[] theColorsList;

	public CarSpawnPrefab()
	{
		this.dist = 4.0F;
	}

	/// <summary>
	/// The scene's car textures, masks and colours are published once, on the first run.
	/// </summary>
	public virtual void Awake()
	{
		// Later instances keep the first arrays even when their own inspector lists differ.
		if (CarSpawnPrefab.firstrun)
		{
			CarSpawnPrefab.carTextures = this.carTexturesList;
			CarSpawnPrefab.masks = this.masksList;
			CarSpawnPrefab.theColors = this.theColorsList;
			CarSpawnPrefab.firstrun = false;
		}
	}

	public virtual void OnNetworkLoadedLevel()
	{
		Vector3 spawnpoint;
		// The host spawns on this point and the client spawns dist to the left in this object's
		// local frame, so the two cars start side by side.
		if (GUIQuabetix.server)
		{
			spawnpoint = this.transform.position;
		}
		else
		{
			spawnpoint = this.transform.TransformPoint(Vector3.left * this.dist);
		}
		// Runs only for selectionGame values above 1; smaller values spawn from Update instead.
		if (GUISettingss.selectionGame > 1)
		{
			Transform thiscar = (Transform)Network.Instantiate(this.playerPrefab[GUISettingss.selectCar], spawnpoint, this.transform.rotation, 0);
			thiscar.name = "Car";
			// Colour indices of 8 and above skip recolouring, the same bound that
			// CarNetworkInit.ChangeColor checks.
			if (GUISettingss.selectedColor < 8)
			{
				this.ChangeColor();
			}
			thiscar.active = true;
			CarSpawnPrefab.carcreated = true;
			GUINavegation.gamestate = "STARTEDONLINE";
			Wheel.splatMap = this.splatMap;
		}
	}

	public virtual void Start()
	{
		CarSpawnPrefab.carcreated = false;
		CarSpawnPrefab.altcreated = false;
		// On a reversed course the spawn point turns 180 degrees and then shifts by dist.
		// Translate works in local space after the turn, so the shift is along the new right.
		if (GUISettingss.countercourse)
		{
			this.transform.Rotate(Vector3.up * 180f);
			this.transform.Translate(Vector3.right * this.dist);
		}
		if (GUINavegation.gamestate == "RESTART" && GUISettingss.selectionGame > 1)
		{
			this.StartCoroutine_Auto(this.InstantiateCar());
		}
	}

	/// <summary>
	/// Places the player car here. In selectionMode 1 it also places a computer car dist to the
	/// left, using either the same model or a random index below GUISettingss.Car.Length, since
	/// Random.Range excludes its upper int bound. After half a second the attached audio plays.
	/// After another half second, a car below the water level is moved back to the spawn point with
	/// its motion cleared.
	/// </summary>
	public virtual IEnumerator InstantiateCar()
	{
		Transform mycar = (Transform)UnityEngine.Object.Instantiate(this.playerPrefab[GUISettingss.selectCar], this.transform.position, this.transform.rotation);
		mycar.name = "Car";
		if (GUISettingss.selectedColor < 8)
		{
			this.ChangeColor();
		}
		if (GUISettingss.selectionMode == 1)
		{
			Vector3 pos = this.transform.TransformPoint(Vector3.left * this.dist);
			Transform compcar;
			if (GUISettingss.sameCar)
			{
				compcar = (Transform)UnityEngine.Object.Instantiate(this.computerPrefab[GUISettingss.selectCar], pos, this.transform.rotation);
			}
			else
			{
				int randomcar = UnityEngine.Random.Range(0, GUISettingss.Car.Length);
				compcar = (Transform)UnityEngine.Object.Instantiate(this.computerPrefab[randomcar], pos, this.transform.rotation);
			}
			compcar.name = "CarAI";
			GUIRadar.othercar = compcar;
		}
		Wheel.splatMap = this.splatMap;
		yield return new WaitForSeconds(0.5f);
		this.audio.Play();
		yield return new WaitForSeconds(0.5f);
		// The player car is looked up by the name "Car" set above.
		GameObject playercar = GameObject.Find("Car");
		if (playercar.transform.position.y < UnderwaterEffects.waterLevel)
		{
			playercar.transform.position = this.transform.position;
			playercar.transform.rotation = this.transform.rotation;
			playercar.rigidbody.velocity = Vector3.zero;
			playercar.rigidbody.angularVelocity = Vector3.zero;
		}
		// carcreated is set only here, about one second after the coroutine starts.
		CarSpawnPrefab.carcreated = true;
	}

	public virtual void Update()
	{
		// Update spawns once per scene. Because InstantiateCar sets carcreated only after its
		// waits, altcreated is set in both branches as soon as a spawn begins.
		if (!CarSpawnPrefab.carcreated && !CarSpawnPrefab.altcreated && GUISettingss.selectionGame < 2 && ModifyTerrain.islandcreated)
		{
			if (GUISettingss.selectionMode == 2)
			{
				Vector3 spawnpoint;
				if (GUIQuabetix.server)
				{
					spawnpoint = this.transform.position;
				}
				else
				{
					spawnpoint = this.transform.TransformPoint(Vector3.left * this.dist);
				}
				Transform thiscar = (Transform)Network.Instantiate(this.playerPrefab[GUISettingss.selectCar], spawnpoint, this.transform.rotation, 0);
				thiscar.name = "Car";
				thiscar.active = true;
				if (GUISettingss.selectedColor < 8)
				{
					this.ChangeColor();
				}
				CarSpawnPrefab.carcreated = true;
				CarSpawnPrefab.altcreated = true;
				GUINavegation.gamestate = "STARTEDONLINE";
				Wheel.splatMap = this.splatMap;
			}
			else
			{
				this.StartCoroutine_Auto(this.InstantiateCar());
				CarSpawnPrefab.altcreated = true;
			}
		}
	}

	/// <summary>
	/// Blends the selected colour into the selected model's shared texture in place, using the same
	/// mask formula as CarNetworkInit.ChangeColor. The texture object itself changes, so every
	/// material using it shows the colour. No index checks are made here; callers test
	/// selectedColor &lt; 8 first.
	/// </summary>
	public virtual void ChangeColor()
	{
		Texture2D carTexture = CarSpawnPrefab.carTextures[GUISettingss.selectCar];
		Texture2D mask = CarSpawnPrefab.masks[GUISettingss.selectCar];
		Color theColor = CarSpawnPrefab.theColors[GUISettingss.selectedColor];
		int w = carTexture.width;
		int h = carTexture.height;
		Color[] theText = carTexture.GetPixels(0);
		Color[] theMask = mask.GetPixels(0);
		for (int i = 0; i < w; i++)
		{
			for (int j = 0; j < h; j++)
			{
				theText[i * w + j].r = Mathf.Clamp(theText[i * w + j].r * theMask[i * w + j].r + theColor.r * (1f - theMask[i * w + j].r), 0f, 1f);
				theText[i * w + j].g = Mathf.Clamp(theText[i * w + j].g * theMask[i * w + j].g + theColor.g * (1f - theMask[i * w + j].g), 0f, 1f);
				theText[i * w + j].b = Mathf.Clamp(theText[i * w + j].b * theMask[i * w + j].b + theColor.b * (1f - theMask[i * w + j].b), 0f, 1f);
			}
		}
		carTexture.SetPixels(theText, 0);
		carTexture.Apply();
	}

	/// <summary>
	/// Removes the departed peer's buffered RPCs and network objects, adds a notice to the chat
	/// log, and stops the game two seconds later.
	/// </summary>
	public virtual IEnumerator OnPlayerDisconnected(NetworkPlayer player)
	{
		Network.RemoveRPCs(player, 0);
		Network.DestroyPlayerObjects(player);
		GUINavegation.chatLog += "\nGame terminated by " + GUIQuabetix.opponent + "\nDisconnecting...";
		GUINavegation.showchat = true;
		yield return new WaitForSeconds(2f);
		GUINavegation.StopGame();
	}

	public virtual void Main()
	{
	}
}
