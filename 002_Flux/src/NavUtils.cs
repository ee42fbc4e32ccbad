using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Static helpers that probe the navigation mesh with NavMesh.SamplePosition and
/// NavMesh.CalculatePath, filtered by an area mask.
/// </summary>
public class NavUtils
{
    /// <summary>
    /// Walks from startPos toward targetPos and returns the first navmesh point found near the
    /// line. Steps are half of sampleDist so that neighbouring sample radii overlap. For example,
    /// 10 units with sampleDist 2 gives 10 samples, 1 unit apart. targetPos itself is never
    /// sampled.
    /// </summary>
    public static bool Cast(Vector3 startPos, Vector3 targetPos, int layers, float sampleDist, out Vector3 foundPos)
    {
        float totalDist = Vector3.Distance(startPos, targetPos);
        // When startPos equals targetPos this is zero, so nothing is sampled and the method
        // returns false.
        int numIterations = Mathf.CeilToInt(totalDist/(sampleDist/2f));
        NavMeshHit hitInfo;
        for (int iteration = 0; iteration < numIterations; iteration++)
        {
            Vector3 loopPos = Vector3.Lerp(startPos, targetPos, (float)iteration/numIterations);
            if (NavMesh.SamplePosition(loopPos, out hitInfo, sampleDist, layers))
            {
                foundPos = hitInfo.position;
                return true;
            }
        }
        foundPos = Vector3.zero;
        return false;
    }
    public static bool GetNearestPosition(Vector3 pos, float maxDist, int layers,out Vector3 foundPos)
    {
        NavMeshHit hitInfo;
        // Starts at 0.25 or at maxDist if that is smaller, then doubles the radius each pass. With
        // maxDist 2 it tries 0.25, 0.5, 1 and 2. The radius never goes past maxDist. A maxDist of
        // zero or less would loop forever, because doubling zero stays zero.
        float currentDist= Mathf.Min(maxDist,0.25f);
        for (;currentDist<= maxDist;currentDist*=2)
        {
            if (NavMesh.SamplePosition(pos, out hitInfo, currentDist, layers))
            {
                foundPos = hitInfo.position;
                return true;
            }
        }

        foundPos = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Returns the layer mask where a pos exists on the navmesh
    /// Returns -1 if no navmesh available at pos
    /// </summary>
    /// <param name="pos">position to check for navmesh</param>
    /// <param name="maxDist">max distance to check for nav mesh</param>
    /// <returns>the first mask where navmesh exists</returns>
    public static int GetLayerMask(Vector3 pos, float maxDist)
    {
        NavMeshHit hitInfo;
        
        //attempt a small distance first, then double the distance each time
        float currentDist = 0.001f;
        // The do/while samples at least once, even when maxDist is below 0.001.
        do
        {
            // ~0 accepts every area, so the returned mask is the area of the closest hit and not a
            // filter.
            if (NavMesh.SamplePosition(pos, out hitInfo, currentDist, ~0))
            {
                return hitInfo.mask;
            }
            currentDist *= 2;
        } while (currentDist <= maxDist);
        return -1;
    }

    /// <summary>
    /// Get a mask of both layers a path may have a node in
    /// </summary>
    public static int GetLayerMask(Vector3 startPos,Vector3 endPos, float maxDist)
    {
        float sampleDist = maxDist*0.5f;
        Vector3 dir = (endPos - startPos).normalized;
        int numSamples = Mathf.FloorToInt(Vector3.Distance(startPos, endPos)/sampleDist);
        int mask=0;
        for (int iteration = 0; iteration < numSamples; iteration++)
        {
            int newMask = GetLayerMask(startPos + dir*sampleDist*iteration, maxDist);
            // A sample that misses returns -1 and adds no area.
            if (newMask != -1)
                mask |= newMask;
        }

        return mask;
    }
    /// <summary>
    /// Steps along the straight line and keeps the last point that snaps to the navmesh. It stops
    /// at the first gap, so foundPos is the furthest reachable point before a break. It returns
    /// false when even the first step misses.
    /// </summary>
    public static bool FindStraightPathPosition(Vector3 startPos, Vector3 targetPos, int layers, float sampleDist, out Vector3 foundPos)
    {
        foundPos = Vector3.zero;
        Vector3 dir = (targetPos - startPos).normalized;
        // Rounded, so a distance shorter than 1.5 sample steps gives at most one iteration and
        // always returns false.
        int numPositions = Mathf.RoundToInt(Vector3.Distance(startPos, targetPos) / sampleDist);
        
        bool found = false;
        //instead of sampling directly, sample nearest - skip first interation so we can move off the starting point without walking backwards
        //note: this will not work for paths DIRECTLY through walls
        for (int iteration = 1; iteration < numPositions; iteration++)
        {
            if(GetNearestPosition(startPos + dir*sampleDist*iteration, sampleDist, layers, out var currentFoundPos))
            {
                foundPos = currentFoundPos;
                found = true;
            }
            else
            {
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// Fills a list with a set of nodes that represent a straight line route within navmesh,
    /// stops at first failed sample - returns false if no nodes added
    /// </summary>
    public static bool GetStraightPathNodes(Vector3 startPos, Vector3 targetPos, int layers, float sampleDist, ref List<Vector3> nodes)
    {
        Vector3 dir = (targetPos - startPos).normalized;
        int numPositions = Mathf.RoundToInt(Vector3.Distance(startPos, targetPos) / sampleDist);

        bool found = false;
        //instead of sampling directly, sample nearest - skip first interation so we can move off the starting point without walking backwards
        //note: this will not work for paths DIRECTLY through walls
        for (int iteration = 1; iteration < numPositions; iteration++)
        {
            if (GetNearestPosition(startPos + dir * sampleDist * iteration, sampleDist, layers, out var foundPos))
            {
                nodes.Add(foundPos);
                // Aims later samples along the direction of the last snapped node, so the line
                // bends to follow the mesh.
                dir = (foundPos - startPos).normalized;
                found = true;
            }
        }
        return found;
    }
    /// <summary>
    /// Gets a list of masks for each unique navmesh type over a straight path
    /// </summary>
    public static void GetStraightPathLayerMasks(Vector3 startPos, Vector3 targetPos, float sampleDist, ref List<int> masks)
    {
        Vector3 dir = (targetPos - startPos).normalized;
        int numPositions = Mathf.RoundToInt(Vector3.Distance(startPos, targetPos) / sampleDist);

        //instead of sampling directly, sample nearest - skip first interation so we can move off the starting point without walking backwards
        //note: this will not work for paths DIRECTLY through walls
        for (int iteration = 1; iteration < numPositions; iteration++)
        {
            var layerMask = GetLayerMask(startPos + dir * sampleDist * iteration, sampleDist);
            if (!masks.Contains(layerMask))
                masks.Add(layerMask);
        }
    }

    /// <summary>
    /// Look for a position on navmesh in specified direction.
    /// Like a raycaster, but uses steps instead of raycasts.
    /// </summary>
    public static bool FindSlopedPathPosition(Vector3 startPos, Vector3 dir, float maxDist,int layers,float stepSize, float sampleDist, out Vector3 foundPos)
    {
        // Steps are taken from the last snapped point rather than from startPos, which lets the
        // walk follow slopes and height changes. foundPos stays at startPos when nothing is found.
        foundPos = startPos;
        int numSteps = Mathf.RoundToInt(maxDist / stepSize);
        bool found = false;
        //instead of sampling directly, sample nearest - skip first interation so we can move off the starting point without walking backwards
        //note: this will not work for paths DIRECTLY through walls
        for (int currentStep = 1; currentStep < numSteps; currentStep++)
        {
            Vector3 currentPos = foundPos + dir * stepSize;
            if (GetNearestPosition(currentPos, sampleDist, layers, out var currentFoundPos))
            {
                foundPos = currentFoundPos;
                found = true;
            }
            else
            {
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// Get the furthest position on the nav mesh in a straight line to a target position
    /// </summary>
    public static bool FindValidPathPosition(Vector3 startPos, Vector3 targetPos, int layers, float maxRotation, out Vector3 foundPos)
    {
        Vector3 startToEnd = targetPos - startPos;
        Vector3 dirToTest = targetPos;
        
        foundPos = targetPos;
        int bailCount = 0;
        bool foundPath = false;
        var path = new NavMeshPath();
        while (bailCount<50&&Vector3.Distance(startPos,dirToTest)>0.1f)
        {
            if (NavMesh.CalculatePath(startPos, dirToTest, layers, path))
            {
                // Two corners form a single straight segment and are accepted at once.
                if (path.corners.Length > 2)
                {
                    float totalRot = 0;
                    Vector3 lastDir = path.corners[1] - path.corners[0];
                    lastDir.Normalize();
                    for (int iteration = 2; iteration < path.corners.Length; iteration++)
                    {
                        Vector3 nextDir = path.corners[iteration] - path.corners[iteration - 1];
                        nextDir.Normalize();
                        //we should be going through each node in a straight line
                        Quaternion rot = Quaternion.FromToRotation(lastDir,nextDir );
                        // Only the yaw part of each turn counts. Angles above 180 are folded, so
                        // 350 counts as 10.
                        float rotY = rot.eulerAngles.y;
                        if (rotY > 180)
                            rotY = 360 - rotY;
                        totalRot +=Mathf.Abs(rotY);
                    }

                    if (totalRot <= maxRotation)
                    {
                        foundPos = path.corners[path.corners.Length - 1];
                        foundPath = true;
                        break;
                    }
                }
                else
                {
                    foundPos = path.corners[path.corners.Length - 1];
                    foundPath = true;
                    break;
                }
            }

            // The fifth pull-back lands on startPos itself, and the distance check then ends the
            // loop. In practice it runs at most about 5 tries, not 50.
            dirToTest -= startToEnd * 0.25f;
            bailCount++;
        }

        return foundPath;
    }
    /// <summary>
    /// Fills a list with nodes that make a valid straight path that follows the navmesh, stops when a node is missed
    /// </summary>
    public static bool GetValidPathNodes(Vector3 startPos, Vector3 targetPos, int layers, float maxRotation, ref List<Vector3> nodes)
    {
        Vector3 startToEnd = targetPos - startPos;
        Vector3 dirToTest = targetPos;
        int bailCount = 0;
        bool foundPath = false;
        var path = new NavMeshPath();
        while (bailCount<50&&Vector3.Distance(startPos,dirToTest)>0.1f)
        {
            if (NavMesh.CalculatePath(startPos, dirToTest, layers, path))
            {
                if (path.corners.Length > 2)
                {
                    float totalRot = 0;
                    Vector3 lastDir = path.corners[1] - path.corners[0];
                    lastDir.Normalize();
                    for (int iteration = 2; iteration < path.corners.Length; iteration++)
                    {
                        Vector3 nextDir = path.corners[iteration] - path.corners[iteration - 1];
                        nextDir.Normalize();
                        //we should be going through each node in a straight line
                        Quaternion rot = Quaternion.FromToRotation(lastDir,nextDir );
                        float rotY = rot.eulerAngles.y;
                        if (rotY > 180)
                            rotY = 360 - rotY;
                        totalRot +=Mathf.Abs(rotY);
                    }

                    if (totalRot <= maxRotation)
                    {
                        for (int i = 1; i < path.corners.Length; i++)
                        {
                            nodes.Add(path.corners[i]);
                        }
                        foundPath = true;
                        break;
                    }
                }
                else
                {
                    nodes.Add(path.corners[path.corners.Length - 1]);
                    foundPath = true;
                    break;
                }
            }

            dirToTest -= startToEnd * 0.25f;
            bailCount++;
        }

        return foundPath;
    }

    /// <summary>
    /// Get the nearest position for an enemy to be when teleporting
    /// </summary>
    public static bool GetTeleportPos(Vector3 startPos, Vector3 endPos, int mask, Vector2 bounds, out Vector3 foundPos)
    {
        foundPos=Vector3.zero;
        if (startPos.x < bounds.x|| startPos.x > bounds.y)
        {
            var path = new NavMeshPath();
            if (NavMesh.CalculatePath(startPos, endPos, mask, path))
            {
                bool found = false;
                Vector3 edgeStart=Vector3.zero,edgeEnd = Vector3.zero;
                for (int i = 0; i < path.corners.Length-1; i++)
                {
                    //outside bounds
                    if (path.corners[i].x < bounds.x || path.corners[i].x > bounds.y)
                    {
                        //inside bounds
                        if (path.corners[i+1].x >= bounds.x && path.corners[i+1].x <= bounds.y)
                        {
                            //we want the vert inside the bounds
                            edgeStart = path.corners[i];
                            edgeEnd = path.corners[i+1];
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    //use Lerp to walk between the two verts - the first position inside bounds is what we want
                    float distance = Vector3.Distance(edgeStart, edgeEnd);
                    // One step is roughly one unit along the edge. For example, an edge 4 units
                    // long gives step 0.25.
                    float step = 1f / distance;
                    for (float progress = 0; progress < 1f; progress+=step)
                    {
                        Vector3 lerpPos = Vector3.Lerp(edgeStart, edgeEnd, progress);
                        if (lerpPos.x >= bounds.x && lerpPos.x <= bounds.y)
                        {
                            // Steps back by one step, so at progress 0 this extrapolates behind
                            // edgeStart.
                            foundPos = Vector3.Lerp(edgeStart, edgeEnd, progress-step);
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the z extent of the navmesh around pos by stepping in -z and then in +z until sampling
    /// fails. Both directions restart from pos.
    /// </summary>
    public static bool GetNavDepth(Vector3 pos, int layers, float sampleDist, out float minDepth, out float maxDepth)
    {
        minDepth=maxDepth = 0;
        bool foundNav = false;
        Vector3 walk = pos;
        Vector3 foundPos;
        while (GetNearestPosition(walk, sampleDist, layers, out foundPos))
        {
            minDepth = foundPos.z;
            walk.z -= sampleDist;
            foundNav = true;
        }

        if (!foundNav)
            return false;
        
        walk = pos;
        while (GetNearestPosition(walk, sampleDist, layers, out foundPos))
        {
            maxDepth = foundPos.z;
            walk.z += sampleDist;
        }
        return true;
    }
}
