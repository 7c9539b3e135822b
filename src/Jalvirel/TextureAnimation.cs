/*
 * Plays a texture sequence on one renderer material, crossfading neighbouring textures through the
 * _BlendTex and _BlendAmt shader properties. Start shows the first texture and hands animate to a
 * new Task; animate waits delay seconds, then drives Fraction from 0 to 1 over totalTime.
 */
using UnityEngine;
using System.Collections;

namespace Jalvirel
{
public class TextureAnimation : MonoBehaviour {
    public float delay = 3f;
    public float totalTime = 4f;
    public int materialIndex = 0;
    public bool loop = false;
    public Texture2D[] textures = null;

    private float fraction;

    public float Fraction {
        get {
            return fraction;
        }
        set {
            fraction = value;
            // Example with 5 textures and fraction 0.6: indices 2 and 3, at fractions 0.5 and
            // 0.75, give a blend of 0.4. Fraction 1 gives index 4 twice and a blend of 0.
            int image1Index = Mathf.Min(Mathf.FloorToInt((textures.Length - 1) * fraction), textures.Length - 1);
            int image2Index = Mathf.Min(image1Index + 1, textures.Length - 1);
            float image1Fraction = image1Index / (float)(textures.Length - 1);
            float image2Fraction = image2Index / (float)(textures.Length - 1);
            float image2Amount = image1Index == image2Index ? 0 : (fraction - image1Fraction) / (image2Fraction - image1Fraction);
            Material m = GetComponent<Renderer>().sharedMaterials[materialIndex];
            m.mainTexture = textures[image1Index];
            m.SetTexture("_BlendTex", textures[image2Index]);
            m.SetFloat("_BlendAmt", image2Amount);
        }
    }

	// Use this for initialization
	void Start () {
        Fraction = 0;
        new Task(animate());
	}

    IEnumerator animate()
    {
        yield return new WaitForSeconds(delay);
        float startTime = Time.time;
        // With loop set, the modulo wraps the fraction forever. Otherwise the loop ends and
        // Fraction is pinned to exactly 1.
        for (float fraction; (fraction = (Time.time - startTime) / totalTime) < 1 || loop; ) {
            Fraction = fraction % 1;
            yield return null;
        }
        Fraction = 1;
    }
}
}
