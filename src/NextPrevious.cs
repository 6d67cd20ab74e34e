/*
 * Shows one child of this object at a time, starting at the index saved under the PlayerPrefs key,
 * and steps through the children with wraparound on ToggleLeft or ToggleRight; the toggles rely on
 * Start having filled TextList first.
 */
using UnityEngine;

public class NextPrevious : MonoBehaviour
{
    public GameObject[] TextList;
    private bool NextScene = false;

    private int index;

    void Start()
    {
        NextScene = false;
        index = PlayerPrefs.GetInt("ModelSelected");
        // Any array assigned in the Inspector is replaced by the children.
        TextList = new GameObject[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            TextList[i] = transform.GetChild(i).gameObject;
        }

        foreach (GameObject go in TextList)
        {
            go.SetActive(false);
        }
        if(TextList[index])
        {
            TextList[index].SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void ToggleLeft()
    {
        TextList[index].SetActive(false);
        index--;
        if(index < 0)
        {
            // With three children, stepping left from 0 wraps to 2.
            index = TextList.Length - 1;
        }
        TextList[index].SetActive(true);
    }
    public void ToggleRight()
    {
        TextList[index].SetActive(false);
        index++;
        if(index == TextList.Length)
        {
            index = 0;
        }
        TextList[index].SetActive(true);
    }
}
