using UnityEngine;

public static class Math3d
{
    // The point of the segment from linePoint1 to linePoint2 that is closest to point.
    public static Vector3 ProjectPointOnLineSegment(Vector3 linePoint1, Vector3 linePoint2, Vector3 point)
    {
        Vector3 line = linePoint2 - linePoint1;
        float lengthSquared = Vector3.Dot(line, line);
        if (lengthSquared == 0)
        {
            return linePoint1;
        }
        float t = Mathf.Clamp01(Vector3.Dot(point - linePoint1, line) / lengthSquared);
        return linePoint1 + line * t;
    }
}
