using System.Collections.Generic;
using UnityEngine;

public class ReplaceTree : MonoBehaviour
{
    public GameObject[] SummerTrees;
    public GameObject[] AutumnTrees;
    public GameObject[] WinterTrees;
    bool changed = false;

    TreeInstance[] originalTrees;
    List<GameObject> spawnedTrees = new List<GameObject>();
    void Start()
    {
        Terrain terrain = Terrain.activeTerrain;
        // Snapshot taken before any key swap, so quitting restores the unswapped trees.
        originalTrees = terrain.terrainData.treeInstances;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            Debug.Log("G");
            ChangeTrees(SummerTrees);
            changed = true;
            // The return lets at most one season apply per frame; G wins over H and J.
            return;
        }

        if (Input.GetKeyDown(KeyCode.H))
        {
            Debug.Log("H");
            ChangeTrees(AutumnTrees);
            changed = true;
            return;
        }

        if (Input.GetKeyDown(KeyCode.J))
        {
            Debug.Log("J");
            ChangeTrees(WinterTrees);
            changed = true;
        }
    }

    void ChangeTrees(GameObject[] newTrees)
    {

        Terrain terrain = Terrain.activeTerrain;

        // The trees of the last swap give way to this season's.
        foreach (GameObject spawnedTree in spawnedTrees)
        {
            Destroy(spawnedTree);
        }
        spawnedTrees.Clear();

        // Every swap starts from the snapshot, because the instances swapped before are reset.
        List<TreeInstance> trees = new List<TreeInstance>(originalTrees);
        for (int i = 0; i < trees.Count; i++)
        {
            TreeInstance tree = trees[i];
            int treeIndex = tree.prototypeIndex;
            // Prototype i is replaced by newTrees[i]; instances whose prototype has no entry stay
            // on the terrain.
            if (treeIndex >= 0 && treeIndex < newTrees.Length)
            {
                // Create the new tree game object
                GameObject newTree = newTrees[treeIndex];
                // Instance positions are normalised to the terrain; with size (1000, 600, 1000),
                // (0.5, 0, 0.25) becomes (500, 0, 250) from the terrain's position. The rotation is
                // in radians.
                Vector3 position = Vector3.Scale(tree.position, (terrain.terrainData.size)) + terrain.transform.position;
                Quaternion rotation = Quaternion.AngleAxis(tree.rotation * Mathf.Rad2Deg, Vector3.up);
                GameObject instantiatedTree = Instantiate(newTree, position, rotation);
                instantiatedTree.transform.parent = terrain.transform;
                spawnedTrees.Add(instantiatedTree);

                // Reset the tree instance in the list
                trees[i] = new TreeInstance();
            }
        }

        // Update the terrain's tree instances
        if (trees.Count > 0)
        {
            terrain.terrainData.SetTreeInstances(trees.ToArray(), false);
            trees.Clear();
            changed = false;
        }
    }

    void OnApplicationQuit()
    {
        // Restores the original trees when quitting
        Terrain.activeTerrain.terrainData.treeInstances = originalTrees;
    }
}
