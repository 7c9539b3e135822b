using UnityEngine;

public class FaceCam : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.LookAt(Camera.main.transform.position);
        // LookAt points the forward axis at the camera; flipping it 180 degrees makes the front of
        // a label or quad readable.
        transform.rotation *= Quaternion.Euler(new Vector3(0, 180, 0));

    }
}
