/*
 * Layer indices as constants: default 0, player 8, UI layers 9 and 10.
 */
using UnityEngine;

public static class NumDef {

	public const int LAYER_DEFAULT = 0;
	public const int LAYER_PLAYER = 8;
	public const int LAYER_3DUI = 9;
	public const int LAYER_2DUI = 10;

}
