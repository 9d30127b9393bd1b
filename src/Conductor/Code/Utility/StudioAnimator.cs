/*
 * Editor gizmo helper that shows where a model's true center and facing lie when they differ from
 * its transform. Each gizmo pass measures the first child renderer's bounds and picks the center
 * from the pivot setting. It maps the forward setting onto the transform's axes, then draws yellow
 * markers for the transform and magenta ones for the corrected values. The five public vectors are
 * written only in that pass, so readers see the results of the most recent gizmo draw.
 */
using UnityEngine;


public class StudioAnimator : MonoBehaviour
{
	#region Enums
	public enum Forward
	{
		PositiveZ = 0,
		NegativeZ = 1,
		PositiveX = 2,
		NegativeX = 3
	}

	public enum Pivot
	{
		Center = 0,
		Bottom = 1
	}
	#endregion

	#region Members
	public Forward forward;
	
	public Pivot pivot = Pivot.Bottom;
	
	#region Backing Fields
	public Vector3 RealCenter { get; set; }
	public Vector3 OriForward { get; set; }
	public Vector3 OriRight { get; set; }
	public Vector3 RealForward { get; set; }
	public Vector3 RealRight { get; set; }
	#endregion

	#endregion
	
	private void OnDrawGizmos()
	{
		// Every gizmo pass turns off offscreen updating on each skinned mesh renderer under this
		// object.
		SkinnedMeshRenderer[] smrs = GetComponentsInChildren<SkinnedMeshRenderer>();
		
		foreach (SkinnedMeshRenderer smr in smrs)
		{
			smr.updateWhenOffscreen = false;
		}
		
		Renderer r = GetComponentInChildren<Renderer>();
		Gizmos.color = Color.yellow;
		// Marker size scales with the model: a bounds diagonal of 2 gives spheres of radius 0.1.
		float centerCubeRadius = r.bounds.size.magnitude / 20;
		Gizmos.DrawSphere(transform.position, centerCubeRadius);
		if (pivot == Pivot.Center)
		{
			RealCenter = transform.position;
		}
		else if (pivot == Pivot.Bottom)
		{
			float realX = transform.position.x;
			// With a bottom pivot the transform sits at the model's base, so the center is raised
			// by half the bounds height.
			float realY = transform.position.y + r.bounds.size.y / 2;
			float realZ = transform.position.z;
			RealCenter = new Vector3(realX, realY, realZ);
		}
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(RealCenter, centerCubeRadius);
		
		OriForward = transform.forward;
		OriRight = transform.right;
		
		//The original direction
		Gizmos.color = Color.yellow;
		float arrowLength = r.bounds.size.magnitude;
		Vector3 arrorTopStart = transform.position + transform.forward * arrowLength;
		Gizmos.DrawLine(transform.position, arrorTopStart);
		float arrowHeadWidth = arrowLength / 10;
		Vector3 mid = arrorTopStart + -transform.forward * arrowHeadWidth;
		Vector3 arrorTopLeftEnd = mid + transform.right * arrowHeadWidth;
		Vector3 arrorTopRightEnd = mid + -transform.right * arrowHeadWidth;
		Gizmos.DrawLine(arrorTopStart, arrorTopLeftEnd);
		Gizmos.DrawLine(arrorTopStart, arrorTopRightEnd);
		
		
		// Rotates the axes about the up direction: for PositiveX the model faces the transform's
		// right, so its right becomes the transform's back.
		switch (forward)
		{
		case Forward.PositiveZ:
			RealForward = transform.forward;
			RealRight = transform.right;
			break;
		case Forward.NegativeZ:
			RealForward = -transform.forward;
			RealRight = -transform.right;
			break;
		case Forward.PositiveX:
			RealForward = transform.right;
			RealRight = -transform.forward;
			break;
		case Forward.NegativeX:
			RealForward = -transform.right;
			RealRight = transform.forward;
			break;
		}
		//The real direction
		Gizmos.color = Color.magenta;
		arrorTopStart = RealCenter + RealForward * arrowLength;
		Gizmos.DrawLine(RealCenter, arrorTopStart);
		mid = arrorTopStart + -RealForward * arrowHeadWidth;
		arrorTopLeftEnd = mid + RealRight * arrowHeadWidth;
		arrorTopRightEnd = mid + -RealRight * arrowHeadWidth;
		Gizmos.DrawLine(arrorTopStart, arrorTopLeftEnd);
		Gizmos.DrawLine(arrorTopStart, arrorTopRightEnd);
	}
}
