/*
 * Plain holder for a label effect's on flag, color, offset and padding; the padding constructor
 * sets the offset to zero.
 */
using UnityEngine;

internal class LabelEffect
{
	public bool enabled;

	public Color color;

	public Vector2 distance;

	public int padding;

	internal LabelEffect(bool enabled, Color color, int padding)
		: this(enabled, color, Vector2.zero)
	{
		this.padding = padding;
	}

	internal LabelEffect(bool enabled, Color color, Vector2 distance)
	{
		this.enabled = enabled;
		this.color = color;
		this.distance = distance;
	}
}
