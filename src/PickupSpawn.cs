/// <summary>
/// One pickup to place: its type, lane, distance along the rail, height and sideways offset.
/// xOffset stays writable so the designer can rescale it.
/// </summary>
public class PickupSpawn {
	public readonly PickUp.Type type;
	public readonly Lane lane;
	public readonly float pathLength;
	public readonly float yPosition;
	public float xOffset;
	public float railAngle;

	public PickupSpawn(PickUp.Type iType, Lane iLane, float iLength, float iYPosition, float iXOffset) {
		type = iType;
		lane = iLane;
		pathLength = iLength;
		yPosition = iYPosition;
		xOffset = iXOffset;
	}

	public enum Lane {
		Left,
		Middle,
		Right
	}
}
