/*
 * Singleton component with no members of its own.
 */
using UnityEngine;
using THUtils;


public class CameraCanvas : Singleton<CameraCanvas>
{
}
