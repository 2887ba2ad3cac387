/*
 * Builds a stack of named child objects, each with its own SpriteRenderer, under this object. It
 * can put one sprite on every layer at once or return a single layer by name. Add creates the
 * lookup table, so every other method needs Add to have run first.
 */
using UnityEngine;
public class LayeredSprite : MonoBehaviour
{
    public void Awake()
    {
        
    }
    // Must be only called and only once before anything else
    public void Add(string[] list) 
    {
        // A new dictionary is made on every call, so a second Add loses the earlier layers from
        // lookup even though they stay children. A duplicate name throws in Dictionary.Add after
        // its object is already created.
        m_arrSprites = new System.Collections.Generic.Dictionary<string, GameObject>();
        int i = 0;
        foreach (string s in list)
        {
            GameObject go = new GameObject();
            go.AddComponent<SpriteRenderer>();
            go.name = s;
            go.transform.parent = this.transform;
            // Each layer is four times this object's local scale. Layer i sits 0.2*i further along
            // world z, so the third name (i = 2) is offset by 0.4.
            go.transform.localScale = transform.localScale * 4;
            go.transform.position = transform.position + new Vector3(0, 0, 0.2f * i);
            m_arrSprites.Add(s, go);
            
            i++;
        }
    }

    public void SetSprite(Sprite s)
    {
        // Every layer gets the same sprite.
        foreach(GameObject go in m_arrSprites.Values)
        {
            go.GetComponent<SpriteRenderer>().sprite = s;
        }
    }

    public GameObject Get(string s)
    {
        // An unknown name gives null rather than throwing.
        if (m_arrSprites.ContainsKey(s))
        {
            return m_arrSprites[s];
        }
        else
        {
            return null;
        }
    }

    public SpriteRenderer GetRenderer(string s)
    {
        if (m_arrSprites.ContainsKey(s))
        {
            return m_arrSprites[s].GetComponent<SpriteRenderer>();
        }
        else
        {
            return null;
        }
    }

    private System.Collections.Generic.Dictionary<string, GameObject> m_arrSprites;
}
