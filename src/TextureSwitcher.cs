/*
 * Each Switch call applies the current texture as _MainTex, then advances with wraparound; with
 * three textures, calls show 0, 1, 2, 0.
 */
using UnityEngine;

public class TextureSwitcher : MonoBehaviour {

    public Texture[] textures;
    int i;
    public  void Switch()
    {
        GetComponent<Renderer>().material.SetTexture("_MainTex", textures[i]);
        if (i < textures.Length - 1)
        {
            i++;
        }else
        {
            i = 0;
        }
            

    }
}
