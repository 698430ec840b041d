// Stand-in for NGUI's widgets and panels (NGUI is not rebuilt here): UIRect, UIWidget, UILabel,
// UISprite, UITexture, UIPanel, UIRoot hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	public bool autoResizeBoxCollider;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public virtual int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); } }
	public virtual int height { get { return mHeight; } set { mHeight = Mathf.Max(2, value); } }
	public Vector2 localSize { get { return new Vector2(width, height); } }

	/// Local bounds of the widget, centred on its pivot.
	public virtual Bounds CalculateBounds() { return new Bounds(Vector3.zero, new Vector3(width, height, 0f)); }
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

	[SerializeField] string mText = "";
	[SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
	public int fontSize = 16;

	public string text { get { return mText; } set { mText = value ?? ""; Resize(); } }
	public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; Resize(); } }
	public override int width { get { return mWidth; } set { mWidth = Mathf.Max(2, value); Resize(); } }

	public override Bounds CalculateBounds() { Resize(); return base.CalculateBounds(); }

	// Text measure with no font here: each glyph is taken as half the font size wide.
	void Resize()
	{
		if (mOverflow != Overflow.ResizeFreely && mOverflow != Overflow.ResizeHeight) return;
		string[] lines = Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-)\]", "").Split('\n');
		float glyph = fontSize * 0.5f;
		if (mOverflow == Overflow.ResizeFreely)
		{
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			mWidth = Mathf.Max(2, Mathf.CeilToInt(longest * glyph));
			mHeight = Mathf.Max(2, lines.Length * fontSize);
		}
		else
		{
			int rows = 0;
			foreach (string l in lines) rows += Mathf.Max(1, Mathf.CeilToInt(l.Length * glyph / mWidth));
			mHeight = Mathf.Max(2, rows * fontSize);
		}
	}
}

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName;
	[SerializeField] float mFillAmount = 1f;

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector2 mClipOffset;
	/// Clip area in panel space: centre x, y and size z (width), w (height); zero size: no clipping.
	[SerializeField] Vector4 mClipRegion;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
	public Vector4 baseClipRegion { get { return mClipRegion; } set { mClipRegion = value; } }
}

/// The UI's root: scales itself so that activeHeight units span the UI camera's view (2 units).
public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	public int manualHeight = 720;
	public int activeHeight { get { return manualHeight; } }

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }
	void Start() { UpdateScale(); }
	void Update() { UpdateScale(); }

	void UpdateScale()
	{
		float s = 2f / activeHeight;
		transform.localScale = new Vector3(s, s, s);
	}

	/// Sends the message to every object under every enabled root.
	public static void Broadcast(string funcName)
	{
		list.RemoveAll(r => r == null);
		foreach (UIRoot r in list.ToArray())
			if (r != null) r.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}
}
