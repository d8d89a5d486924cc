/*
 * Runs a loading-transition state machine held in a ReactiveProperty. StartTransition sets start,
 * which keeps Container across scene loads and fires LoadingStart. The animation calls Started to
 * reach animation_started, and started follows DelayIdleSeconds later, or after ForceIdleSeconds
 * if Started never comes. EndTransition and Finished mirror this through the finish states.
 * Callers wait with OnceStarted and OnceFinished.
 */
using System;
using UnityEngine;
using Zenject;
using UniRx;

public class TransitionAnimator : MonoBehaviour
{
	[Inject]
	GameSettings settings;

	public enum states{
		notinitialized,
		start,
		animation_started,
		started,
		finish,
		animation_finished,
		finished,
	};

	public ReactiveProperty<states> State = new ReactiveProperty<states>(states.notinitialized);
	public GameObject Container;
	public float DelayIdleSeconds = .5f, ForceIdleSeconds = 2.5f;
	public float DelayFinishedSeconds = .5f, ForceFinishedSeconds = 5;
	
	[Inject]
	private void Init() {
		// Guards against subscribing twice if Init runs again.
		if (State.Value != states.notinitialized) {
			return;
		}
		
		State.Where (s => s == states.start).Subscribe(_ => {
			DontDestroyOnLoad (Container);
			GetComponent<Animator> ().SetTrigger ("LoadingStart");
		}).AddTo (this);
		State.Where (s => s == states.finish).Subscribe(_ => {
			GetComponent<Animator> ().SetTrigger ("LoadingEnd");
		}).AddTo (this);

		// The first of two sources wins: animation_started plus DelayIdleSeconds, or the forced
		// fallback. If Started comes at 0.2 s, started is set at 0.7 s; if it never comes, at 2.5
		// s. Switch drops a pending wait when start is set again.
		State
			.Where (s => s == states.start)
			.Select(_ => {
				return State
					.Where (s => s == states.animation_started).Take (1).Delay (TimeSpan.FromSeconds (DelayIdleSeconds))
					.Merge (Observable.Return (states.animation_started).Delay (TimeSpan.FromSeconds (ForceIdleSeconds)))
					.Take (1);
			})
			.Switch ()
			.Subscribe (_ => {
				State.Value = states.started;
			})
			.AddTo (this);
		State
			.Where (s => s == states.finish)
			.Select (_ => {
				return State
					.Where (s => s == states.animation_finished).Take (1).Delay (TimeSpan.FromSeconds (DelayFinishedSeconds))
					.Merge (Observable.Return (states.animation_finished).Delay (TimeSpan.FromSeconds (ForceFinishedSeconds)))
					.Take (1);
			})
			.Switch ()
			.Subscribe (_ => {
				State.Value = states.finished;
			})
			.AddTo (this);
	}

	public void StartTransition(){
		State.Value = states.start;
	}

	public void EndTransition(){
		State.Value = states.finish;
	}

	public void Started(){
		// Only acts in the start state, so stray calls from the animation are ignored.
		if (State.Value == states.start) {
			State.Value = states.animation_started;
		}		
	}

	public void Finished(){
		if (State.Value == states.finish) {
			State.Value = states.animation_finished;
		}
	}

	public IObservable<states> OnceStarted(){
		return State.Where (s => s == states.started).Take(1);
	}

	public IObservable<states> OnceFinished(){
		return State.Where (s => s == states.finished).Take(1);
	}

	public static TransitionAnimator FromGameObject(GameObject obj){
		// Expects a direct child named "cloudParent" under obj.
		return obj.transform.Find ("cloudParent").gameObject.GetComponent<TransitionAnimator>();
	}
}
