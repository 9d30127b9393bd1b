/*
 * Each LateUpdate, copies the source camera's position, orthographic size and aspect, so it
 * follows movement made during Update; rotation is not copied.
 */
using LANDAREL;

using UnityEngine;

namespace LANDAREL
{
  [AddComponentMenu("LandaRel/Synced Camera")]
  public class SyncedCamera : MonoBehaviour
  {
    public Camera source;
    private Camera cam;

    void Start()
    {
      cam = GetComponent<Camera>();
    }

    void LateUpdate()
    {
      transform.position = source.transform.position;
      cam.orthographicSize = source.orthographicSize;
      cam.aspect = source.aspect;
    }
  }
}
