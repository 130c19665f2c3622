/*
 * Runs a finite state machine whose states are delegates. Transition passes an event and an
 * argument to the current handler, and a handler moves the machine by calling Set, which raises
 * ExitingState, swaps the handler, then raises EnterState. Set labels each move with the last
 * value given to Transition. When history capture is on, Set appends a text line built from state
 * names that Utilities derives from handler method names through a regex, and
 * GetDiagramFromHistories merges several such histories into sorted lines.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FiniteStateMachine
{
	public class StateManager<TTransition, TArg> where TTransition : IComparable
	{
		public delegate void StateHandler(TTransition transition, TArg arg);
		public delegate void StateChangeHandler(object sender, EventArgs args);

		public class EventArgs
		{
            public StateHandler OldState;
            public StateHandler NewState;
			public TTransition WhatHappened;
			public TArg Arg;

            public EventArgs(StateHandler oldState, StateHandler newState, TTransition whatHappened, TArg arg)
			{
				OldState = oldState;
				NewState = newState;
				WhatHappened = whatHappened;
				Arg = arg;
			}
		}

		public StateHandler CurrentState
		{
			get {return mState;}
		}

		public string CurrentStateName
		{
			// Returns the handler's method name, or the regex's first group when it matches; with
			// the standard convention a handler named InIdleState gives "Idle", and a null state
			// gives "null".
			get { return Utilities.GetStateName(mState, mStateHandlerNamingConvention); }
		}

		public bool CaptureHistory
		{
			get {return mCaptureHistory;} 
		}

		public List<string> History
		{
			// Null until the first recorded move, because the list is created lazily in Set and
			// the constructor's initial Set records nothing.
			get	{return mHistory;} 
		}

		public Regex StateHandlerNamingConvention
		{
			get	{return mStateHandlerNamingConvention;} 
		}

		public StateChangeHandler EnterState;
		public StateChangeHandler ExitingState;

		public StateManager(StateHandler initialState, TArg initialArg)
		{
			if (initialState == null)
				throw new ArgumentNullException("initialState");
			mStateHandlerNamingConvention = Utilities.StandardStateHandlerNamingConvention;
			// Runs while EnterState and ExitingState are still unassigned and mState is null, so
			// the initial state raises no events and adds no history line.
			Set(initialState, initialArg);
		}

		public StateManager(StateHandler initialState, TArg initialArg, bool captureHistory)
		{
			if (initialState == null)
				throw new ArgumentNullException("initialState");
			mStateHandlerNamingConvention = Utilities.StandardStateHandlerNamingConvention;
			mCaptureHistory = captureHistory;
            Set(initialState, initialArg);
		}

		private StateHandler mState;
		private bool mCaptureHistory;
		private List<string> mHistory;
		private Regex mStateHandlerNamingConvention;

		/// <summary>
		/// Only records whatHappened and calls the current handler; the state changes only if the
		/// handler or another caller calls Set, which then labels the move with this recorded
		/// value.
		/// </summary>
		public void Transition(TTransition whatHappened, TArg arg)
		{
			mLastTransition = whatHappened;
			if (mState != null)
				mState(whatHappened, arg);
		}

        public void Set(StateHandler newState, TArg arg)
		{
			EventArgs eventArgs = null;

			if (mCaptureHistory && (mState != null))
			{
				if (mHistory == null)
					mHistory = new List<string>();
				// Example: moving from InIdleState to InRunState after Transition(Start, ...) adds
				// "Idle  -- Start-->  Run".
				mHistory.Add(CurrentStateName + "  -- " + mLastTransition.ToString() + "-->  " + Utilities.GetStateName(newState, mStateHandlerNamingConvention));
			}

			if ((ExitingState != null) || (EnterState != null))
			{
                // Built before mState changes, so it still holds the old handler, and shared by
                // both events; it stays null only when neither event has a subscriber.
                eventArgs = new EventArgs(mState, newState, mLastTransition, arg);
				if (ExitingState != null)
					ExitingState(this, eventArgs);
			}

            mState = newState;

			if (EnterState != null)
				EnterState(this, eventArgs);
		}

		private TTransition mLastTransition;
	}

	public class Utilities
	{
		public static readonly Regex StandardStateHandlerNamingConvention = new Regex("In(.*)State", RegexOptions.IgnoreCase);
		

		public static string GetStateName(Delegate state, Regex namingConvention)
		{
			if (state == null)
				return "null";
			string stateName = state.Method.Name;
			Match stateNameMatch = namingConvention.Match(stateName);
			if (stateNameMatch.Success)
				stateName = stateNameMatch.Groups[1].Value;
			return stateName;
		}

    /// <summary>
    /// Examine the histories of multiple finite state machines in an attempt to ascertain the overall usefulness of states and state transitions.
    ///</summary>
    ///<param name="history">The list of histories (each history a list of its states) over which to examine.  You can obtain this value from StateManager.History.</param>
    ///<param name="count">Whether or not to include the number of occurrences of each state along with that state's description.</param>
    /// <returns>A string containing one state per line, each showing that state's usage as well as its transition to the next state,
    /// wherever applicable.</returns>
    public static string GetDiagramFromHistories(List<List<string>> history, bool count)
    {
      // Counts each marked state text across all histories: the first entry of each non-empty
      // history gets a leading "*" and the last a trailing one, so ["A","B","A"] adds "*A", "B"
      // and "A*" once each, and a one-entry history ["A"] adds "*A*". Null or empty histories are
      // skipped.
      Dictionary<string, int> stateToCountMap = new Dictionary<string, int>();
      foreach (List<string> histogramSet in history)
      {
        if (histogramSet != null && histogramSet.Count > 0)
        {
          int i = 0;
          int n = histogramSet.Count - 1;
          foreach (string histogramState in histogramSet)
          {
            string state = histogramState;
            if (i == 0)
              state = "*" + state;
            if (i == n)
              state = state + "*";

            if (stateToCountMap.ContainsKey(state))
            {
              stateToCountMap[state] = stateToCountMap[state] + 1;
            }
            else
            {
              stateToCountMap[state] = 1;
            }
            i++;
          }
        }
      }

      List<string> lines = new List<string>();
      foreach (var kvp in stateToCountMap)
      {
        string line = kvp.Key;
        if (count)
        {
          line += " (" + kvp.Value.ToString() + ")";
        }
        lines.Add(line);
      }
      // Sorts with the default string comparison, so lines come out alphabetical rather than in
      // transition order; each line ends with CR LF, and empty input gives an empty string.
      lines.Sort();

      string returnValue = "";
      foreach (string line in lines)
      {
        returnValue = returnValue + line + "\r\n";
      }

      return returnValue;
    }
	}
}
