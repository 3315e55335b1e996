/*
 * Circles this object around the object tagged Center, about the world up axis, at obsSpeed
 * degrees per second.
 */
using UnityEngine;

public class Obstacle_First : MonoBehaviour
{
    private GameObject center;

    [SerializeField]
    private float obsSpeed;

    void Start()
    {
        center = GameObject.FindGameObjectWithTag("Center");
    }
    
    private void FixedUpdate()
    {
        
        transform.RotateAround(center.transform.position, Vector3.up, obsSpeed * Time.deltaTime);
    }
}
