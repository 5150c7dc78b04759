/*
 * Holds the material, mesh and vertex, UV and triangle buffers that NetEntity fills; its own Start
 * and Update do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetCircles : MonoBehaviour
{
    public Material material;
    public List<Vector3> vertices;
    public List<Vector2> uv0;
    public List<int> triangles;

    public Mesh mesh;

    public float lineWidth = 0.5f;

    void Start()
    {

    }

    void Update()
    {

    }
}
