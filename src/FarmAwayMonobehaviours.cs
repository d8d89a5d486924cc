/*
 * Runs a coroutine with no existing MonoBehaviour needed: each call creates a fresh GameObject
 * that is kept across scene loads, runs the iterator as a nested coroutine on it, and destroys
 * that object once the iterator finishes.
 */
using UnityEngine;
using System.Collections;

public class Coroutiner
{
	public static Coroutine StartCoroutine(IEnumerator iterationResult)
	{
		var go = new GameObject ("Coroutiner");
		var instance = go.AddComponent (typeof(CoroutinerInstance)) as CoroutinerInstance;
		return instance.ProcessWork(iterationResult);          
	}
}

public class CoroutinerInstance : MonoBehaviour
{
	void Awake() 
	{
		DontDestroyOnLoad (this);	
	}

	public Coroutine ProcessWork(IEnumerator iterationResult) 
	{            
		return StartCoroutine(DestroyWhenComplete(iterationResult));
	}

	public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
	{
		yield return StartCoroutine(iterationResult);
		Destroy(gameObject);
	}
}
