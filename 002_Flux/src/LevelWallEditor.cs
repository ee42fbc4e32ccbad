/*
 * Places wall prefabs during play by clicking: each left click snaps the tracked hero's position
 * to a grid and adds a wall there unless one already lies within a grid cell. Created walls are
 * kept in a list, so ClearWalls can remove them in either edit or play mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelWallEditor : MonoBehaviour {
  public Transform editorHero;
  public Transform wallParent;
  public GameObject wallPrefab;

  public float gridSize = 10.0f;
  public float graphicsScale = 1.0f;

  List<GameObject> walls = new List<GameObject>();
  public Vector3 wallOffset = Vector3.zero;

  public void CreateWall(Vector3 vec)
  {
    GameObject wall = Instantiate(wallPrefab, vec, Quaternion.identity) as GameObject;
    wall.transform.parent = wallParent;

    // Child graphics are rescaled only outside edit mode, and each child's world position becomes
    // the wall position times graphicsScale.
    if( !Application.isEditor || Application.isPlaying )
    {
      foreach (Transform child in wall.transform)
      {
        child.localScale = (Vector3.one * graphicsScale);
        child.position = wall.transform.position * graphicsScale;
      }
    }

    walls.Add(wall);
  }

  public void ClearWalls()
  {
    foreach (GameObject wall in walls)
    {
      // Destroy is not allowed outside play mode in the editor, so DestroyImmediate is used there.
      if (Application.isEditor && !Application.isPlaying)
        DestroyImmediate(wall);
      else
        Destroy(wall);
    }
    walls.Clear();
  }

  public List<GameObject> Walls
  {
    get { return walls; }
  }

  void Update()
  {
    if( editorHero == null ) {
      if (AIBlackboard.Instance != null && AIBlackboard.Instance.Players.Count > 0) {
        editorHero = AIBlackboard.Instance.Players [0].transform;
      }
    }

    if( Input.GetMouseButtonDown(0) && editorHero != null ) {
      Vector3 snapPos = editorHero.position + wallOffset;
      // With gridSize 10, a position of (13, 4, 26) snaps to (10, 0, 30).
      snapPos.x = Mathf.Round(snapPos.x / gridSize) * gridSize;
      snapPos.y = Mathf.Round(snapPos.y / gridSize) * gridSize;
      snapPos.z = Mathf.Round(snapPos.z / gridSize) * gridSize;

      bool valid = true;
      foreach( GameObject wall in walls ) {
        // A distance under gridSize means a wall already holds this cell.
        if( Vector3.Distance( wall.transform.position, snapPos ) < gridSize )
        {
          valid = false;
          break;
        }
      }

      if( valid )
        CreateWall( snapPos );
    }
  }

}
