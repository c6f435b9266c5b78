/*
 * Runs an IEnumerator one step per Update call so the game loop can drive it, and tracks whether
 * it is running, paused or finished. Update skips stepping while paused, or while the game is
 * delaying updates if bPauseWhileGameplayIsDelayed is set. Stop marks it finished for good. An
 * optional callback runs when the enumerator ends, or from Stop on request. The setters return the
 * instance for chaining, and the static helpers yield once per frame until accumulated game time
 * passes a delay.
 */
using System.Collections;
using System.Collections.Generic;

namespace DungeonMans
{
	public class Coroutine
	{
		private IEnumerator _coroutine;
		private ECoroutineState _state;
		// pretty simple - if this is set to true, the gameplay update must be delayed until this coroutine is finished
		public bool bDelayGameplayUntilFinished;
		public bool bPauseWhileGameplayIsDelayed;
		private bool bFinishImmediatelyOnNextUpdate;


		/// <summary>
		/// may be null
		/// </summary>
		private System.Action<Coroutine> _actionOnFinished;

		public ECoroutineState State { get { return _state; } }

		public Coroutine SetFunction(IEnumerator f)
		{
			_coroutine = f;
			return this;
		}

		public void Update()
		{
			// Only Stop sets this flag, so a stopped coroutine stays finished even if Resume is
			// called afterward.
			if(bFinishImmediatelyOnNextUpdate)
			{
				_state = ECoroutineState.finished;
				return;
			}
			if(_state==ECoroutineState.paused || (dmUtilities.theGame.bDelayingUpdate && bPauseWhileGameplayIsDelayed))
			{
				return;
			}

			// SetFunction must have been called first, and each call advances the enumerator by
			// one step.
			if(!_coroutine.MoveNext())
			{
				_state = ECoroutineState.finished;
				_actionOnFinished?.Invoke(this);
				return;
			}
		}

		public void Pause()
		{
			_state = ECoroutineState.paused;
		}

		public void Resume()
		{
			_state = ECoroutineState.running;
		}

		public void Stop( bool bRunOnFinishedAction = false )
		{
			bFinishImmediatelyOnNextUpdate = true;
			_state = ECoroutineState.finished;
			if(bRunOnFinishedAction)
			{
				// A stopped coroutine never reaches its natural end, so the action only runs here when asked.
				_actionOnFinished?.Invoke(this);
			}
		}

		public Coroutine SetOnFinished(System.Action<Coroutine> done)
		{
			_actionOnFinished = done;
			return this;
		}

		// Debug
		public static System.Collections.IEnumerator Debug_TestCoroutine(double dDelay)
		{
			dmUtilities.theGame.AddStringToConsole("Coroutine delay set for " + dDelay + " seconds...");
			double dTime=0;
			while(dTime < dDelay)
			{
				dTime += dmUtilities.theGame.GameUpdateFrameDeltaTime;
				yield return null;
			}

			dmUtilities.theGame.AddStringToConsole("Coroutine delay ended!");
			yield break;
		}

		public static void Debug_TestOnFinishedCoroutine(Coroutine c)
		{
			dmUtilities.theGame.AddStringToConsole("A coroutine has finished!");
		}
		public static IEnumerator WaitForSeconds(float f)
		{
			while(f >0)
			{
				f -= (float)dmUtilities.theGame.GameUpdateFrameDeltaTime;
                yield return null;
				
			}

			yield break;
		}
	}
}
