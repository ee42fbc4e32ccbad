/*
 * Static physics queries for level geometry: the floor height under a point, and the nearest walls
 * ahead of and behind a point along Z. Each wall result says whether the hit collider allows
 * sliding. That check is cached in static fields, one slot per ray direction, and all callers
 * share those slots.
 */
using UnityEngine;

public class LevelUtils {
  static Collider lastWallCollider1 = null;
  static Collider lastWallCollider2 = null;
  static bool canSlide1, canSlide2;

  /// <summary>
  /// Casts 100 units straight down and, on a miss, raises the start by heightStep and tries again,
  /// ten casts in all, so with the default step the last cast starts 45 above startPos. Only the
  /// Default layer is tested, and NaN means no hit, so callers must check with float.IsNaN.
  /// </summary>
  public static float GetFloorHeight( Vector3 startPos, float heightStep = 5.0f, string layerName = "Default" )
  {
    RaycastHit info;
    int layer = ( 1 << LayerMask.NameToLayer ( "Default" ) );
    for (int i = 0; i < 10; i++)
    {
      bool hit = Physics.Raycast(startPos, -Vector3.up, out info, 100.0f, layer);
      if (hit)
        return info.point.y;

      startPos.y += heightStep;
    }
    return float.NaN;
  }

  public static bool GetWalls( out WallInfo info, Vector3 pos, float facingFactor = -0.5f, float maxDist = 100.0f, string layerName = "Default" )
  {
    // Should move to init with optimizing
    int layer = ( 1 << LayerMask.NameToLayer ( "Default" ) );

    return GetWalls(out info, pos, facingFactor, maxDist, layer);
  }

  /// <summary>
  /// A hit counts as a wall only when the dot of its normal with the ray direction is below
  /// facingFactor. At -0.5 a surface facing straight back (dot -1) passes and one parallel to the
  /// ray (dot 0) does not. A side with no wall stays at infinity and slidable, and the default mask
  /// leaves out layer 2.
  /// </summary>
  public static bool GetWalls( out WallInfo info, Vector3 pos, float facingFactor, float maxDist = 100.0f, int layer = ~(1 << 2) )
  {
    info.nearZ = float.NegativeInfinity;
    info.farZ = float.PositiveInfinity;
    info.canSlideNearZ = info.canSlideFarZ = true;

    bool hitWall = false;

    Vector2 nearestSideway = new Vector2(float.MaxValue, float.MinValue);
    RaycastHit hitInfo;

    if( (Physics.Raycast( pos, Vector3.forward, out hitInfo, maxDist, layer )) &&
          (Vector3.Dot(hitInfo.normal, Vector3.forward) < facingFactor) )
    {
      info.farZ = hitInfo.point.z;

      // Reusing the stored flag for the same collider saves a GetComponent call on repeated
      // queries.
      if( hitInfo.collider == lastWallCollider1 ) {
        info.canSlideFarZ = canSlide1;
      } else {
        lastWallCollider1 = hitInfo.collider;
        canSlide1 = hitInfo.collider.GetComponent<IgnoreWallSlide>() == null;
        info.canSlideFarZ = canSlide1;
      }

      hitWall = true;
    }

    if( (Physics.Raycast( pos, -Vector3.forward, out hitInfo, maxDist, layer )) &&
          (Vector3.Dot(hitInfo.normal, -Vector3.forward) < facingFactor) )
    {
      info.nearZ = hitInfo.point.z;

      if( hitInfo.collider == lastWallCollider2 ) {
        info.canSlideNearZ = canSlide2;
      } else {
        lastWallCollider2 = hitInfo.collider;
        canSlide2 = hitInfo.collider.GetComponent<IgnoreWallSlide>() == null;
        info.canSlideNearZ = canSlide2;
      }

      hitWall = true;
    }

    return hitWall;
  }
}
