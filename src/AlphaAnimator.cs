/*
 * Fades the alpha of renderers under this object whose material has the named color property, in
 * three configurable phases: in on enable, a repeating loop, and out before the object is
 * deactivated or destroyed. Each alpha is a factor applied to the alpha captured from each
 * material in GetRenderers, so a factor of 1 restores the original look. Update runs a small state
 * machine, with 0 for in, 1 for loop, 2 for out and -1 for idle, moving _time from 0 to 1 along
 * each phase's curve.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AlphaAnimator : MonoBehaviour
{
	[Serializable]
	public class State
	{
		public bool enable;

		public AnimationCurve curve;

		public float speed;

		[Range(0f, 1f)]
		public float alpha1;

		[Range(0f, 1f)]
		public float alpha2;
	}

	[SerializeField]
	private State _onEnable;

	[SerializeField]
	private State _onLoop;

	[SerializeField]
	private State _onDisable;

	[SerializeField]
	private string shaderColorParamName;

	private int _currentState;

	private float _time;

	private List<Renderer> renderers = new List<Renderer>();

	/// <summary>
	/// Original alpha for each renderer at the same index; it stays null until Start, which makes
	/// Update skip.
	/// </summary>
	private float[] alphaBkps;

	private bool toDestroy;

	private void Start()
	{
		GetRenderers();
		if (!_onEnable.enable && _onLoop.enable)
		{
			_currentState = 1;
		}
	}

	/// <summary>
	/// Reading .material gives each renderer its own material instance, so the fades never touch a
	/// shared material.
	/// </summary>
	private void GetRenderers()
	{
		renderers.Clear();
		Renderer rootRenderer = GetComponent<Renderer>();
		if (rootRenderer && rootRenderer.material.HasProperty(shaderColorParamName))
		{
			renderers.Add(rootRenderer);
		}
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			if (renderer && renderer.material.HasProperty(shaderColorParamName))
			{
				renderers.Add(renderer);
			}
		}
		alphaBkps = new float[renderers.Count];
		for (int j = 0; j < renderers.Count; j++)
		{
			alphaBkps[j] = renderers[j].material.GetColor(shaderColorParamName).a;
		}
	}

	private void OnEnable()
	{
		if (_onEnable.enable)
		{
			_currentState = 0;
		}
		else if (_onLoop.enable)
		{
			_currentState = 1;
		}
		else
		{
			_currentState = -1;
		}
		_time = 0f;
		// Applies the first frame at once; on the very first enable Start has not run yet, so
		// Update returns early.
		Update();
	}

	private void OnDisable()
	{
		_time = 0f;
		_currentState = 0;
		// Restores every original alpha.
		SetAlpha(1f);
	}

	private void SetAlpha(float alpha)
	{
		for (int i = 0; i < renderers.Count; i++)
		{
			if (renderers[i])
			{
				Color color = renderers[i].material.GetColor(shaderColorParamName);
				renderers[i].material.SetColor(shaderColorParamName, new Color(color.r, color.g, color.b, alphaBkps[i] * alpha));
			}
		}
	}

	private void Update()
	{
		if (alphaBkps == null)
		{
			return;
		}
		float alpha = 1f;
		switch (_currentState)
		{
		case 0:
		{
			float t = _onEnable.curve.Evaluate(Mathf.Clamp01(_time));
			alpha = Mathf.Lerp(_onEnable.alpha1, _onEnable.alpha2, t);
			// Without a loop phase the fade-in holds its last curve value, because _time keeps
			// growing but is clamped; with speed 2 the fade-in takes 0.5 seconds.
			if (_time > 1f && _onLoop.enable)
			{
				_currentState = 1;
				_time = 0f;
			}
			else
			{
				_time += _onEnable.speed * Time.deltaTime;
			}
			break;
		}
		case 1:
		{
			float t = _onLoop.curve.Evaluate(Mathf.Clamp01(_time));
			alpha = Mathf.Lerp(_onLoop.alpha1, _onLoop.alpha2, t);
			_time += _onLoop.speed * Time.deltaTime;
			// Wraps in both directions, so a negative speed plays the loop backwards.
			if (_time > 1f)
			{
				_time = 0f;
			}
			if (_time < 0f)
			{
				_time = 1f;
			}
			break;
		}
		case 2:
		{
			float t = _onDisable.curve.Evaluate(Mathf.Clamp01(_time));
			alpha = Mathf.Lerp(_onDisable.alpha1, _onDisable.alpha2, t);
			_time += _onDisable.speed * Time.deltaTime;
			// Once past 1 the object is destroyed or deactivated as Destroy or Disable chose;
			// deactivation runs OnDisable, which restores the alpha.
			if (_time > 1f)
			{
				if (toDestroy)
				{
					UnityEngine.Object.Destroy(gameObject);
				}
				else
				{
					gameObject.SetActive(value: false);
				}
			}
			break;
		}
		}
		SetAlpha(alpha);
	}

	/// <summary>
	/// Without a fade-out phase the object is deactivated at once.
	/// </summary>
	public void Disable()
	{
		if (_onDisable.enable)
		{
			_currentState = 2;
			_time = 0f;
			toDestroy = false;
		}
		else
		{
			gameObject.SetActive(value: false);
		}
	}

	public void Destroy()
	{
		if (_onDisable.enable)
		{
			_currentState = 2;
			_time = 0f;
			toDestroy = true;
		}
		else
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
