using System;
using System.Collections;
using UnityEngine;

namespace BRIBEVEL
{
	/// <summary>
	/// Generic version of Coroutine, capable of providing you the value that was returned by the inner coroutine.
	/// </summary>
	/// <typeparam name="T">The type you expect the inner coroutine to return</typeparam>
	public class Coroutine<T>
	{
		private bool _hasValue;
		private T _value;
		private Exception _exception;
		private MonoBehaviour _owner;
		private IEnumerator _wrapper;
		private IEnumerator _wrapped;
		private UnityEngine.Coroutine _internalCoroutine;

		/// <summary>
		/// The value returned by the inner coroutine.
		/// </summary>
		public T Value
		{
			get
			{
				// An exception from the inner coroutine, or a cancel, is rethrown on every read of
				// Value.
				if (_exception != null)
				{
					throw _exception;
				}
				if (!_hasValue)
				{
					// Thrown while still running, and also when the inner coroutine ended without
					// yielding a T.
					throw new InvalidOperationException();
				}
				return _value;
			}
		}

		/// <summary>
		/// Whether or not there is a value available. If true, the value returned can be retrieved in its Value property.
		/// </summary>
		public bool HasValue { get { return _hasValue; } }

		/// <summary>
		/// The actual UnityEngine.Coroutine. This allows you to yield on this variable from another coroutine
		/// if you want to wait until it completes. (although no value will be returned)
		/// </summary>
		public UnityEngine.Coroutine InternalCoroutine { get { return _internalCoroutine; } }

		/// <summary>
		/// Whether or not the coroutine was stopped manually by calling Cancel.
		/// </summary>
		public bool IsCancelled { get { return _exception is OperationCanceledException; } }

		/// <summary>
		/// Event listener you can use to receive a notification if (when) the coroutine finishes.
		/// </summary>
		public event Action Finished;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner">The MonoBehavior object where you wish the wrap to be stored.</param>
		/// <param name="wrapped">The inner coroutine. The result of calling StartCoroutine() inside this coroutine must alwasys return a value of type T.</param>
		public Coroutine(MonoBehaviour owner, IEnumerator wrapped)
		{
			_owner = owner;
			_wrapped = wrapped;
			_wrapper = WrapperCoroutine();
			// The coroutine starts as soon as the object is built; there is no separate start
			// call.
			_internalCoroutine = _owner.StartCoroutine(_wrapper);
		}

		/// <summary>
		/// Allows you to cast this Coroutine object to a regular UnityEngine.Coroutine object.
		/// </summary>
		public static explicit operator UnityEngine.Coroutine(Coroutine<T> coroutine)
		{
			return coroutine.InternalCoroutine;
		}
		/// <summary>
		/// Allows you to cast this Coroutine object directly to the value returned by the inner coroutine.
		/// </summary>
		public static explicit operator T(Coroutine<T> c)
		{
			return c.Value;
		}

		/// <summary>
		/// Use this method if you want to cancel the coroutine.
		/// </summary>
		public void Cancel()
		{
			// Only a still-running coroutine can be cancelled; a second call or a call after an
			// error does nothing.
			if (_owner != null)
			{
				_owner.StopCoroutine(_wrapper);
				_exception = new OperationCanceledException();
				Finish();
			}
		}

		/// <summary>
		/// Wraps the inner coroutine, acting as a middle man between it and its starter.
		/// This method gets the value that was yielded in the inner coroutine and makes it accessible 
		/// from the coroutine wrapper object.
		/// </summary>
		private IEnumerator WrapperCoroutine()
		{
			while (true)
			{
				// MoveNext runs inside try so errors are caught, while the yield sits outside it
				// because C# forbids yield inside a try with a catch.
				try
				{
					if (!_wrapped.MoveNext())
					{
						break;
					}
				}
				catch (Exception e)
				{
					_exception = e;
					break;
				}

				var current = _wrapped.Current;
				// The first yielded value of type T ends the coroutine; any later steps of the
				// inner routine never run.
				if (current != null && current is T)
				{
					_value = (T)current;
					_hasValue = true;
					break;
				}
				// Non-T values, such as wait instructions, pass through to Unity so the inner
				// coroutine's waits still apply.
				yield return _wrapped.Current;
			}
			Finish();
		}

		/// <summary>
		/// Performs what should happen when the inner Coroutine (not the wrapper) is finished for whatever reason.
		/// </summary>
		private void Finish()
		{
			(_wrapped as IDisposable)?.Dispose();
			// Listeners run once: the event and owner are cleared afterwards so this object holds
			// no references.
			if (Finished != null)
			{
				Finished();
			}
			_owner = null;
			Finished = null;
		}
	}

	/// <summary>
	/// Contains extension methods for Monobehaviors and IEnumerators
	/// </summary>
	public static class CoroutineExtensions
	{
		/// <summary>
		/// Extension method that starts a generic Coroutine wrapping a coroutine that otherwise would not be able to return any values.
		/// Provides a way to access the value returned by 'wrapped'.
		/// </summary>
		/// <typeparam name="T">The Type the wrapped Coroutine will return.</typeparam>
		/// <param name="obj">The object that will run the wrapped Coroutine. (AKA: self)</param>
		/// <param name="wrapped">The Coroutine that will be wrapped by the resulting Coroutine object.</param>
		/// <returns>A Coroutine object with the ability to return a value of any type you choose.</returns>
		public static Coroutine<T> StartCoroutine<T>(this MonoBehaviour obj, IEnumerator wrapped)
		{
			return new Coroutine<T>(obj, wrapped);
		}
	}
}
