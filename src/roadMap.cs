using UnityEngine;
using System.Collections;

[System.Serializable]
/// <summary>
/// Creates the road splat maps and merges them with the terrain splat map.
/// </summary>
public class roadMap : MonoBehaviour {
    public Transform splatMesh;
    public Transform splatMeshBack;
    private Camera renderCam;
    public Material splatMeshMaterial;
    public RenderTexture renderText;

    public Texture2D   terrainSplatMap;
    public Texture2D   roadSplatMap;
    public Texture2D   tempSplatMap1; 
    public Texture2D   tempSplatMap2; 
    public Texture2D   splatmap;
    public Texture2D splatmapOrig;
    private int   terrainSplatmapSize;
    public int roadlayer = 10;
    
    /// <summary>
    /// Creates a new base splat map from the road that will be
    /// used to create the wide terrain splat map.
    /// </summary>
    /// <param name="expandWidth">Determines the expansion of the base road splat map. Negative values are allowed.</param>
    /// <param name="smoothingLevel">Value determines the smoothing of the base road splat map. Negative values are allowed.</param>
    /// <param name="splatmapFlag">If <c>true</c> a splat map is stored internally. Otherwise, all previous changes on the map will be undone.</param>
    public virtual IEnumerator HandleSplatMap(int expandWidth, int smoothingLevel, bool splatmapFlag){
        // The first yield defers all work to the next step of the coroutine, so callers see no
        // change on the frame the coroutine is started.
        yield return null;
        /* a backup of the original splat map will be made */
        if (splatmapOrig == null && splatmap != null)
            splatmapOrig = (Texture2D)Instantiate(splatmap);
        
        // Without a splat map there is nothing to back up (Instantiate refuses null), and the
        // work below is skipped too.
        if (splatmap == null) {
            /* nothing to do without a splat map */
        }
        else if (!splatmapFlag) Restore();	/* restore the splatmap to its original version */
        else {
            
            /* create two temporary copies of the road texture */
            tempSplatMap1 = (Texture2D)Instantiate(track.myTexture);
            tempSplatMap2 = (Texture2D)Instantiate(track.myTexture);
        	
			// A negative width or level skips that step; with negative smoothing, both fields then
			// hold the same texture object.
			if (expandWidth >= 0 ) ((blur)GetComponent("blur")).ExpandTexture (expandWidth, tempSplatMap1, track.myTexture);
			if (smoothingLevel >= 0) ((blur)GetComponent("blur")).SmoothTexture (smoothingLevel, tempSplatMap2, tempSplatMap1);
			else tempSplatMap2 = tempSplatMap1;
			
			// A non-square road map is re-rendered square at the terrain splat map width, so the
			// pixel loops and the merge can index both maps with the same coordinates.
			if (tempSplatMap2.width != tempSplatMap2.height) {
            	tempSplatMap1 = MakePower2 ("", tempSplatMap1, tempSplatMap1, splatmap.width, false);
            	tempSplatMap2 = MakePower2 ("", tempSplatMap2, tempSplatMap2, splatmap.width, false);
            }
            ((blur)GetComponent("blur")).ExpandTexture (30, tempSplatMap1, tempSplatMap2); 	/* expand the road texture */
        	
	        /* only use the alpha map for the splat map creation */
	        for (int i = 50; i < tempSplatMap1.width-50; i++) {
	            for (int j=50; j < tempSplatMap1.height-50; j++) {
            		Color c = tempSplatMap1.GetPixel(i,j);       
	                // Pixels that are at least half road in the expanded map keep the smoothed
	                // value; all others are forced to zero colour and full alpha, clipping the
	                // smoothing to the expanded outline.
	                if (c.a >= 0.5f) {
	                   /** ignore **/
	                }
	                else {
	                    tempSplatMap2.SetPixel(i, j, Color.black);
	                }
	            }
	        }
            // The result is handed over through static fields; splatready is set even when there
            // was no splat map, so a waiter is always released.
            ModifyTerrain.widesplatmap = tempSplatMap2;
        }
        ModifyTerrain.splatready = true;
        yield return null;
    }
    
    /// <summary>
    /// Creates the road map from the road texture using render to texture. See MakePower2().
    /// </summary>
    public virtual void HandleRoadMap(int swidth, string path){
        tempSplatMap2 = (Texture2D)Instantiate(track.myTexture);
        tempSplatMap2 = MakePower2 (path, tempSplatMap2, tempSplatMap2, swidth, false);
    }
    
    /// <summary>
    /// Returns the texture of the current road map. Method uses unity render to texture functionality,
    /// i.e. make an orthographic view and take a snapshot from the road mesh using a splat shader.
    /// </summary>
    /// <param name="path">Path of the PNG to store the output map. If empty, nothing is stored. </param>
    /// <param name="matTex">The input map. This can be the 2D road texture or the road control map.</param>
    /// <param name="targetTex">Target tex (splatSize x splatSize).</param>
    /// <param name="splatSize">Size of the target splat map (splat size x splatSize).</param>
    /// <param name="terrainSplatMod">If <c>true</c> the output splat map is a terrain splat map. Otherwise it can be another texture.</param>
    public virtual Texture2D MakePower2 (string path, Texture2D matTex, Texture2D targetTex, int splatSize, bool terrainSplatMod) {
    	/* set the material */
		splatMeshMaterial.SetTexture("_MainTex", matTex);
        // The ortho mesh is found by name on every call, so the scene must hold an object named
        // "orthoMesh".
        GameObject.Find("orthoMesh").renderer.material = splatMeshMaterial;
        
        /* get the render camera from script component */
        renderCam = ((track)(GetComponent("track"))).renderCam;
        
        /* activate the splat camera material for taking the snapshot (first-person camera uses background material!)*/
        track.road.renderer.material = ((track)(GetComponent("track"))).roadMaterialOrth;
        
        // Only the road layer is rendered; roadlayer must be in 0 to 31 for the shift to give a
        // valid mask.
        renderCam.cullingMask = 1<<roadlayer; /* only show the splatMesh layer */

        /* make a temporary mesh of adequate size to avoid huge splat maps */
        Vector3 meshScale = splatMesh.localScale;
        // The mesh is scaled to one world unit per output pixel, so a splatSize of 512 fills a 512
        // x 512 unit quad that the camera frames exactly.
        meshScale.x =
            meshScale.y = splatSize;
        splatMesh.localScale = meshScale;
            
        Vector3 backScale = splatMeshBack.localScale;
        // The back mesh is 10 units larger than the splat mesh, so it fills the frame behind the
        // road mesh.
        backScale.x =
            backScale.y = splatSize + 10;
        splatMeshBack.localScale = backScale;
        
        /* create new render texture for the splat map */
        RenderTexture renderTexture = new RenderTexture(splatSize, splatSize, 16);
        
		/* set render texture */        
		renderCam.targetTexture = renderTexture;
		renderCam.enabled = true;
        
        /* prepare orthographic shot of the road mesh */
        float    sh = splatSize / 2.0f;
        Vector3  newPos = renderCam.transform.position;
		newPos.y -= 1;
		renderCam.transform.LookAt(newPos);
		
        renderCam.orthographic = true;
		Vector3 camAngles = renderCam.transform.eulerAngles;
		camAngles.x = 90;
		camAngles.y = 0;
		camAngles.z = 0;
		renderCam.transform.eulerAngles = camAngles;
        Vector3 camPos = splatMesh.position;
        camPos.y = sh;
        renderCam.transform.position = camPos;
        renderCam.orthographicSize = sh;        
        // The far plane limits how much lies behind the mesh is captured.
        renderCam.farClipPlane = 1500.0f; 	/* cull back garbage */
        renderCam.Render();                 /* take snapshot */
        
        /* read texture pixels into a new texture */
        RenderTexture.active = renderCam.targetTexture;

        /* convert the RenderTexture to an ARGB32 Texture2D */
        byte[] bytes = null;
        Texture2D snapshot = new Texture2D (renderCam.targetTexture.width, renderCam.targetTexture.height, TextureFormat.ARGB32, false);
        // ReadPixels copies from RenderTexture.active, so the active texture must be set before
        // this call and cleared afterwards.
        snapshot.ReadPixels (renderCam.pixelRect, 0, 0);
        snapshot.Apply();

		/* if we do not design a terrain splatmap do the following... */
        if (!terrainSplatMod) {
	        for (int i = 0; i < snapshot.width; i++) {
	            for (int j=0; j < snapshot.height; j++) {
	            	Color col = snapshot.GetPixel(i, j);
					// Alpha is what the colour channels leave over, then snapped: below 0.2
					// becomes 0 and above 0.75 becomes 1, e.g. a pixel with r+g+b = 0.9 gives 0.1
					// and becomes 0.
					col.a = 1.0f - col.r - col.g - col.b;	// alpha is what the colour channels leave over
					if (col.a < 0.2f) col.a = 0.0f;
					else if (col.a > 0.75f) col.a = 1.0f;
					col.r = 0;
					col.g = 0;
					col.b = 0;
	            	snapshot.SetPixel (i, j, col);
	            }
	        }
        }
        
        /* mark the corners black when the map is stored */
        if (path != string.Empty) {
			// The four corner pixels of a stored map are set to black.
			snapshot.SetPixel (0, 0, Color.black);
	        snapshot.SetPixel (snapshot.width-1, 0, Color.black);
	        snapshot.SetPixel (0, snapshot.height-1, Color.black);
	        snapshot.SetPixel (snapshot.width-1, snapshot.height-1, Color.black);
        }
    
        snapshot.Apply();
        
        if (path != string.Empty) {
		    bytes = snapshot.EncodeToPNG();
		    System.IO.File.WriteAllBytes (path, bytes);
		}
		
		/* deactivate camera and release the render texture */
        renderCam.enabled = false;
        RenderTexture.active = null;
        // The render texture was created in this call and is released and destroyed before
        // returning; the snapshot is a separate Texture2D.
        renderTexture.Release();
        renderCam.targetTexture = null;
        Destroy(renderTexture);

        /* activate the FP camera material for normal use */
        track.road.renderer.material = ((track)(GetComponent("track"))).roadMaterial;
        return snapshot;
    }
    
    /// <summary>
    /// Initialises the current splat map directly from an input splat map.
    /// </summary>
    /// <param name="sm">Splatmap.</param>
    /// <param name="abFlag">If <c>true</c> set the alpha channel of the splat map to one.</param>
    public virtual void InitSplatMap (Texture2D sm, bool abFlag){
        splatmap = (Texture2D)Instantiate(sm);
        // The first map initialised fixes the terrain splat map size used later by the exports.
        if (terrainSplatmapSize == 0) terrainSplatmapSize = splatmap.width;

	    if (abFlag) {
			for (int i = 0; i < splatmap.width; i++) {
				// Both loops run to the width, so a square map is assumed.
				for (int j=0; j < splatmap.width; j++) {
					Color c = splatmap.GetPixel(i,j); 
					c.a = 1;
					splatmap.SetPixel(i, j, c); 
				}
			}
			splatmap.Apply();
		}  
    }
    
    /// <summary>
    /// Merges the base splat map with the initial terrain splat map. 
    /// </summary>
    public virtual void MergeSplatMaps(){
    	Texture2D a = ((track)(GetComponent("track"))).splatmap;
    	Texture2D b = (Texture2D)Instantiate(a);
    	
        /* merge the points of the original map and the expanded splat map */
        for (int i = 0; i < splatmapOrig.width; i++) {
            for (int j=0; j < splatmapOrig.width; j++) {
                Color co = splatmapOrig.GetPixel(i,j);     	/* the original splat map pixel */
                Color cn = tempSplatMap2.GetPixel(i, j); 	/* road splat map pixel */
                // Road alpha is scaled by the global opacity before it darkens the original colour
                // channels, e.g. alpha 1 at opacity 0.5 halves r, g and b.
                cn.a = cn.a * track.opacityLevel;			/*  road opacity influence the opacity of the road splatmap */
                if (cn.a > 0) {
                    co.r = co.r * (1.0f - cn.a);
                    co.g = co.g * (1.0f - cn.a);
                    co.b = co.b * (1.0f - cn.a);
                    // Alpha is recomputed as what the channels leave over, so the road share grows
                    // by what the colour channels lost.
                    co.a = 1.0f - co.r - co.g - co.b;
                }
                else {
                	co.a = 1.0f - co.r - co.b - co.g;
                }
                a.SetPixel(i, j, co); 
            }
        }
        a.Apply();
    }
    
    /// <summary>
    /// Saves a given texture as PNG.
    /// </summary>
    /// <param name="tex">Tex.</param>
    public virtual void SaveTex (Texture2D tex){
        byte[] bytes = tex.EncodeToPNG();
        System.IO.File.WriteAllBytes(System.IO.Directory.GetCurrentDirectory() + "/testtex.png", bytes);
    }

    /// <summary>
    /// Applies the splat map to the terrain. Recomputes the alpha channel from the colour channels.
    /// </summary>
    public virtual void ApplySplatMap (){
        /* recompute the alpha channel of each splat map point */
        for (int i = 0; i < splatmap.width; i++) {
            for (int j=0; j < splatmap.width; j++) {
                Color co = splatmap.GetPixel(i,j);
                Color cn = tempSplatMap2.GetPixel(i, j);
                co.a = 1.0f - co.r - co.g - co.b;
                splatmap.SetPixel(i, j, co);
            }
        }
        splatmap.Apply();
    }

    /// <summary>
    /// Restores the terrain splat map.
    /// </summary>
    public virtual void Restore(){
    	/* restore splat map */
        for (int i = 0; i < splatmapOrig.width; i++) {
            for (int j=0; j < splatmapOrig.width; j++) {
                Color c = splatmapOrig.GetPixel(i,j);
                c.a = 1.0f - c.r - c.g - c.b;
                splatmap.SetPixel(i, j, c);
            }
        }
        splatmap.Apply();
    }
    
    /// <summary>
    /// Exports the terrain splat map (not merged with RoadBuilder splat map).
    /// </summary>
    /// <param name="path">Path for the output file.</param>
    public virtual void ExportMap (string path){
        Texture2D mymap = null;
        // The export reads the "er3dSplatmap" component of the active terrain; if it is missing or
        // has no splat map, mymap stays null and the loop below fails.
        if (Terrain.activeTerrain.gameObject.GetComponent("er3dSplatmap") && ((track)(Terrain.activeTerrain.gameObject.GetComponent("er3dSplatmap"))).splatmap != null) 
        	mymap = (Texture2D)Instantiate(((track)(Terrain.activeTerrain.gameObject.GetComponent("er3dSplatmap"))).splatmap);
            
        /* make the alpha channel opaque */
        for (int i = 0; i < mymap.width; i++) {
            for (int j=0; j < mymap.width; j++) {
                Color c = mymap.GetPixel(i,j);
                c.a = 1.0f;
                mymap.SetPixel(i, j, c);          
            }
        }  	
        mymap.Apply();
            	
    	/* set resolution of the terrain */
        if (terrainSplatmapSize != mymap.width) mymap = MakePower2 ("", mymap, mymap, terrainSplatmapSize, true);
        
        /* convert the splat map to PNG and store it */
        byte[] bytes = mymap.EncodeToPNG();
        System.IO.File.WriteAllBytes (path,  bytes);		
    }

    /// <summary>
    /// Saves only the roadbuilder splat map.
    /// </summary>
    /// <param name="path">Path of the output file.</param>
    public virtual void SaveRoadSplatmap(string path){
    	/* set resolution of terrain */
        if (terrainSplatmapSize != tempSplatMap2.width) tempSplatMap2 = MakePower2 ("", tempSplatMap2, tempSplatMap2, terrainSplatmapSize, false);
		
		/* convert splat map to PNG and store it */
        byte[] bytes = tempSplatMap2.EncodeToPNG();
        System.IO.File.WriteAllBytes (path,  bytes);		    
    }
    
    /// <summary>
    /// Import a terrain splat map in order to initialise the road builder base splat map and for display purposes.
    /// </summary>
    public virtual void ImportSplatMap(){
    	
    	/* get the texture from the import terrain object */
    	Texture2D t = ((track)(GetComponent("importTerrain"))).splatText;
    	
    	/* copy the imported map into the track splat map */
    	Texture2D a = ((track)(GetComponent("track"))).splatmap;
    	// Resize changes the target to the imported size before copying; pixels come from the
    	// import, so earlier content is not kept.
    	a.Resize(t.width, t.height);
    	for (int i = 0; i < t.width; i++) {
            for (int j=0; j < t.width; j++) {
            	Color c = t.GetPixel(i, j);
                // Alpha is recomputed before InitSplatMap, which then sets it back to one because
                // of the true flag.
                c.a = 1.0f - c.r - c.g - c.b;						// alpha is what the colour channels leave over
                a.SetPixel(i, j, c);            	
            }
        }
        a.Apply();

		/* initialize splat map */
		InitSplatMap(a, true);
    }
  
    /// <summary>
    /// Main method for compilation.
    /// </summary>
    public virtual void Main (){}
}
