/*
 * Wraps a value in a class so several holders share one mutable Value.
 */
using UnityEngine;

public class Persistent<T> {
	public T	Value;
	public Persistent(T _value) { Value = _value; }
}
