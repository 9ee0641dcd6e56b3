// Stand-in for the NGUI widgets the scripts use: a sprite and a label with plain values and no drawing.
using UnityEngine;

public class UISprite : MonoBehaviour
{
	public int width = 100, height = 100;
	public string spriteName;
	// Without an atlas there is no art size to take, so the size stays.
	public void MakePixelPerfect() { }
}

public class UILabel : MonoBehaviour
{
	public string text;
}
