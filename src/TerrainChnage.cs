/*
 * Swaps the terrain's layers between two palettes on each Space press, starting from palette1,
 * with currentPalette recording which one is applied.
 */
using UnityEngine;

public class TerrainChnage : MonoBehaviour
{
    public TerrainLayer[] palette1;
    public TerrainLayer[] palette2;

    private Terrain terrain;
    private int currentPalette = 1;

    void Start()
    {
        // Needs a Terrain on this same GameObject.
        terrain = GetComponent<Terrain>();
        SetTerrainPalette(palette1);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (currentPalette == 1)
            {
                SetTerrainPalette(palette2);
                currentPalette = 2;
            }
            else
            {
                SetTerrainPalette(palette1);
                currentPalette = 1;
            }
        }
    }

    void SetTerrainPalette(TerrainLayer[] newPalette)
    {
        terrain.terrainData.terrainLayers = newPalette;
        // Flush makes the changed layers take effect on the terrain.
        terrain.Flush();
    }
}
