/*
 * Moves this object each frame along the facing transform's forward direction, forward or backward
 * at the given speed, until StopMoving is called.
 */
using UnityEngine;

public class MovePlayer : MonoBehaviour
{
    private bool isMoving;
    public Transform facingTransform;
    float speed;
    bool forwardDirection = true;
    /// <summary>
    /// Scaling by (1,0,1) zeroes the vertical part of forward, so a tilted view moves slower but
    /// never up or down.
    /// </summary>
    Vector3 planeVector = new Vector3(1, 0, 1);

    public void StartMovingForward(float speed)
    {
        isMoving = true;
        forwardDirection = true;
        this.speed = speed;
    }

    public void StartMovingBackward(float speed)
    {
        isMoving = true;
        forwardDirection = false;
        this.speed = speed;
    }

    public void StopMoving()
    {
        isMoving = false;
        speed = 0.0f;
    }

    private void Update()
    {
        if (isMoving)
        {
            if (forwardDirection)
                this.transform.position += Vector3.Scale(facingTransform.forward, planeVector) * Time.deltaTime * speed;
            else
                this.transform.position -= Vector3.Scale(facingTransform.forward, planeVector) * Time.deltaTime * speed;
        }
    }
}
