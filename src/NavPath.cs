/*
 * Result of a path search: outcome, target point, waypoint positions and delivery time.
 */
using UnityEngine;

public class NavPath
{
	public float CreationTime;
	public NavPathResult Result;
	public Vector3 TargetPoint;
	public Vector3[] Waypoints;
}
