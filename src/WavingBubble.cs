/*
 * Draws a wobbling bubble as numCircles concentric filled disc meshes. Each ring's outline is a
 * list of polar MapPoints held on springs toward a target radius. Awake copies tuning from the
 * scene's WavingManager, builds a child mesh object per ring and seeds each outline with
 * Perlin-noise bumps. Each FixedUpdate sometimes kicks random points, steps the spring and damping
 * physics, blends each radius toward its neighbours, then rebuilds every mesh from the points.
 */
using System.Collections.Generic;
using UnityEngine;

public class WavingBubble : MonoBehaviour
{
    private WavingManager manager;
    public int segments = 100;
    public int numCircles = 3;
    public float baseRadius = 4f;
    public float radiusDifference = 4f;
    public float scaleWhole = 0.25f;

    public float speed = 1f;
    public float smoothFactor = 0.01f;
    public float dampingFactor = 0.99f;
    public float springConstant = 0.01f;
    /// <summary>
    /// Minimum and maximum seconds between perturbation rounds. A new interval is drawn after each
    /// round.
    /// </summary>
    public Vector2 randomPerturbationIntervalRange = new Vector2(0.2f, 3f);
    public float perturbationAmount = 1f;
    public float InitialPerturbationAmount = 0.5f;

    /// <summary>
    /// Material k goes to ring k. Rings beyond the array's length reuse element 0, so at least one
    /// material is needed.
    /// </summary>
    public Material[] circleMaterial;
    /// <summary>
    /// One list per ring, each with segments + 1 points. The last point sits at angle 2π, in the
    /// same place as the first.
    /// </summary>
    public List<List<MapPoint>> mapPointsList;
    private List<Mesh> meshes;
    private float perturbationTimer;
    private float currentPerturbationInterval;

    /// <summary>
    /// Gets baseRadius + k * radiusDifference for each ring in Awake. Unlike the mesh radius, this
    /// value ignores scaleWhole.
    /// </summary>
    public List<float> circleRadii;
    private Vector2 startPosition;

    /// <summary>
    /// perturbationAmount is multiplied by baseRadius, so bigger bubbles wobble more.
    /// InitialPerturbationAmount takes the manager's InitialPerturbationAmount.
    /// </summary>
    private void GetManagerValues() {
        scaleWhole = manager.scaleWhole;
        smoothFactor = manager.smoothFactor;
        dampingFactor = manager.dampingFactor;
        springConstant = manager.springConstant;
        randomPerturbationIntervalRange = manager.randomPerturbationIntervalRange;
        perturbationAmount = manager.perturbationAmount * baseRadius;
        InitialPerturbationAmount = manager.InitialPerturbationAmount;
    }

    private void Awake()
    {

        startPosition = transform.position;
        // One random offset per bubble stretches the Perlin sample along the angle, so bubbles
        // start with different bump shapes.
        float radiusRandomOffset = Random.Range(0.5f, 2);

        meshes = new List<Mesh>();
        mapPointsList = new List<List<MapPoint>>();

        manager = GameObject.Find("WavingManager").GetComponent<WavingManager>();
        if (manager != null)
        {
            // When the manager is found, its values replace this bubble's public tuning fields, so
            // per-bubble Inspector edits to those fields have no effect.
            GetManagerValues();
        }

        // 创建多个圆形对象
        for (int k = 0; k < numCircles; k++)
        {
            MeshFilter meshFilter = new GameObject("CircleMesh" + k).AddComponent<MeshFilter>();
            // Parenting makes each ring object move with the bubble from then on.
            meshFilter.transform.parent = transform; // 将圆形对象设为当前对象的子对象

            MeshRenderer meshRenderer = meshFilter.gameObject.AddComponent<MeshRenderer>();
            if (k + 1 <= circleMaterial.Length)
            {
                meshRenderer.material = circleMaterial[k];
            }
            else
            {
                meshRenderer.material = circleMaterial[0];
            }

            Mesh mesh = new Mesh();
            meshFilter.mesh = mesh;
            meshes.Add(mesh);

            circleRadii.Add(baseRadius + k * radiusDifference);

            List<MapPoint> mapPoints = new List<MapPoint>();
            // Only baseRadius is scaled. With baseRadius 4, scaleWhole 0.25 and radiusDifference
            // 4, the rings get radii 1, 5 and 9.
            float radius = baseRadius * scaleWhole + k * radiusDifference;
            for (int i = 0; i <= segments; i++)
            {
                // i runs up to segments inclusive, so 100 segments give 101 points from 0 to 2π.
                float angle = (float)i / segments * Mathf.PI * 2;
                mapPoints.Add(new MapPoint
                {
                    Angle = angle,
                    r = radius + Mathf.PerlinNoise(radiusRandomOffset * angle * 0.5f, 1) * perturbationAmount * InitialPerturbationAmount * scaleWhole,
                    TargetRadius = radius,
                    Velocity = 0
                });
            }
            mapPointsList.Add(mapPoints);
        }
        currentPerturbationInterval = Random.Range(randomPerturbationIntervalRange.x, randomPerturbationIntervalRange.y);
    }

    private void FixedUpdate()
    {
        perturbationTimer += Time.deltaTime;
        if (perturbationTimer >= currentPerturbationInterval)
        {
            AddRandomPerturbation();
            perturbationTimer = 0;
            currentPerturbationInterval = Random.Range(randomPerturbationIntervalRange.x, randomPerturbationIntervalRange.y);
        }

        for (int j = 0; j < mapPointsList.Count; j++)
        {
            for (int i = 0; i < mapPointsList[j].Count; i++)
            {
                // MapPoint is a class, so changes made through point go straight into the list
                // entry.
                MapPoint point = mapPointsList[j][i];
                float displacement = point.r - point.TargetRadius;
                // The spring pull is −springConstant × displacement, added once per step without
                // deltaTime. Damping multiplies velocity by dampingFactor^|displacement|, so
                // distant points lose more speed. At displacement 0.5, 0.99^0.5 ≈ 0.995.
                point.Velocity -= springConstant * displacement;
                point.Velocity *= Mathf.Pow(dampingFactor, Mathf.Abs(displacement));
                point.r += point.Velocity * Time.deltaTime;
            }
        }

        ApplySmoothing();
        UpdateMeshes();
    }

    private void AddRandomPerturbation()
    {
        foreach (var mapPoints in mapPointsList)
        {
            // The loop stops before the duplicate closing point and wraps indices by segments, so
            // that point is never kicked directly. Each point has a 1% chance per round to start a
            // kick.
            for (int i = 0; i < segments; i++)
            {
                if (Random.value < 0.01f)
                {
                    int influenceRange = 5;
                    // Subtracting 0.5 lets a kick push inward or outward. The factor below tapers
                    // it linearly: full at j = 0, 0.8 at ±1 and zero at ±5.
                    float randomValue = (Mathf.PerlinNoise(i, Time.time * 10) - 0.5f) * perturbationAmount * scaleWhole;
                    for (int j = -influenceRange; j <= influenceRange; j++)
                    {
                        // Adding segments before the modulo keeps the index non-negative near the
                        // start: i = 2 and j = −5 give (2 − 5 + 100) % 100 = 97.
                        int index = (i + j + segments) % segments;
                        float factor = 1 - Mathf.Abs(j) / (float)influenceRange;
                        float value = randomValue * factor;
                        mapPoints[index].Velocity += value * 5;
                    }
                }
            }
        }
    }

    private void ApplySmoothing()
    {
        foreach (var mapPoints in mapPointsList)
        {
            // Results go to a separate array first, so every point blends this step's unsmoothed
            // values rather than neighbours already changed.
            float[] smoothedValues = new float[mapPoints.Count];

            for (int i = 0; i < mapPoints.Count; i++)
            {
                // Wrapping uses Count, here 101, so the first point and the duplicate last point
                // count as neighbours.
                int prevIndex = (i - 1 + mapPoints.Count) % mapPoints.Count;
                int nextIndex = (i + 1) % mapPoints.Count;

                float currentValue = mapPoints[i].r;
                float prevValue = mapPoints[prevIndex].r;
                float nextValue = mapPoints[nextIndex].r;

                // smoothFactor sets how far a point moves toward its neighbours' mean: 0.01 moves
                // it 1% of the way per step.
                smoothedValues[i] = Mathf.Lerp(currentValue, (prevValue + nextValue) / 2, smoothFactor);
            }

            for (int i = 0; i < mapPoints.Count; i++)
            {
                mapPoints[i].r = smoothedValues[i];
            }
        }
    }

    private void UpdateMeshes()
    {
        for (int j = 0; j < mapPointsList.Count; j++)
        {
            List<MapPoint> mapPoints = mapPointsList[j];
            Mesh mesh = meshes[j];

            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            // Vertex 0 is the centre of the fan and the outline follows at indices 1 onward. The
            // centre UV (0,0) and rim UV (1,1) give a shader a gradient from centre to edge.
            vertices.Add(Vector3.zero);
            uvs.Add(new Vector2(0.0f, 0.0f));

            foreach (var point in mapPoints)
            {
                vertices.Add(point.ToCartesian());
                uvs.Add(new Vector2(1, 1));
            }

            // Each triangle is (0, i, i+1), and the last one wraps to vertex 1. With 101 outline
            // vertices, vertex 101, the duplicate at 2π, is in no triangle.
            for (int i = 1; i <= segments; i++)
            {
                triangles.Add(0);
                triangles.Add(i);
                triangles.Add(i + 1 <= segments ? i + 1 : 1);
            }

            // Clearing first keeps the new vertex list from being checked against the old triangle
            // indices.
            mesh.Clear();
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.SetUVs(0, uvs);
            mesh.RecalculateNormals();
        }
    }
}

/// <summary>
/// One outline sample in polar form. ToCartesian uses Angle and the current r and ignores
/// TargetRadius.
/// </summary>
public class MapPoint
{
    public float Angle;
    public float r;
    public float TargetRadius;
    public float Velocity;

    public Vector3 ToCartesian()
    {
        float x = Mathf.Cos(Angle) * r;
        float y = Mathf.Sin(Angle) * r;
        return new Vector3(x, y, 0);
    }
}
