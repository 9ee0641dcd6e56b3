/*
 * Two banner positions with implicit values: TOP is 0, BOTTOM is 1.
 */
using UnityEngine;

public enum iAdGravity
{
	TOP,
	BOTTOM
}
