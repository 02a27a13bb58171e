/*
 * Gives the "Take 001" clip a slightly random speed and start point, and lets callers pause it and
 * resume it later.
 */
using UnityEngine;

public class AnimalAnimation : MonoBehaviour {
	
	Animation anim;
	
	float normalizedTime;
	
	void Start () {
		
		anim = GetComponent<Animation>();
		anim["Take 001"].speed = Random.Range(0.99f,1.01f);
		anim["Take 001"].normalizedTime = Random.Range(0f,1f);
	}
	
	public void StartAnimation () {
		
		anim.Play();
		// This is set after Play, so the clip resumes from where StopAnimation saved it.
		anim["Take 001"].normalizedTime = normalizedTime;
		
	}
	
	public void StopAnimation () {
		
		normalizedTime = anim["Take 001"].normalizedTime;
		anim.Stop();
		
	}
}
