/*
 * Tests StateManager, a state machine whose current state is a handler delegate. Transition calls
 * the current handler, and a handler moves the machine by calling Set with the next handler. Door
 * supplies two such handlers that log each call. The tests check the call order, the ExitingState
 * and EnterState events, the recorded history and the text diagram built from several histories.
 */
using System;
using System.Collections.Generic;
using FiniteStateMachine;
using Xunit;

public class StateMachineTests
{
	class Door
	{
		public List<string> Calls = new List<string>();
		public StateManager<string, int> Machine;

		public void InClosedState(string transition, int arg)
		{
			Calls.Add("Closed " + transition + " " + arg);
			if (transition == "open")
				Machine.Set(InOpenState, arg);
		}

		public void InOpenState(string transition, int arg)
		{
			Calls.Add("Open " + transition + " " + arg);
			if (transition == "close")
				Machine.Set(InClosedState, arg);
		}
	}

	[Fact]
	public void TransitionsCallTheCurrentHandlerAndRaiseEvents()
	{
		Door door = new Door();
		// The third argument true turns on History; without it History is null.
		door.Machine = new StateManager<string, int>(door.InClosedState, 0, true);
		StateManager<string, int> machine = door.Machine;
		List<string> events = new List<string>();
		machine.ExitingState += (sender, e) => events.Add("exit " + Name(e.OldState) + ">" + Name(e.NewState) +
			" on " + e.WhatHappened + " " + e.Arg + " in " + machine.CurrentStateName);
		machine.EnterState += (sender, e) => events.Add("enter " + Name(e.NewState) + " in " + machine.CurrentStateName);

		machine.Transition("knock", 1);
		machine.Transition("open", 2);
		machine.Transition("close", 3);

		Assert.Equal(new[] { "Closed knock 1", "Closed open 2", "Open close 3" }, door.Calls);
		// The knock transition raises no events because its handler did not call Set. ExitingState
		// fires while the old state is still current, and EnterState fires after the switch.
		Assert.Equal(new[] { "exit Closed>Open on open 2 in Closed", "enter Open in Open",
			"exit Open>Closed on close 3 in Open", "enter Closed in Closed" }, events);
		Assert.Equal(new[] { "Closed  -- open-->  Open", "Open  -- close-->  Closed" }, machine.History);
		Assert.Equal("Closed", machine.CurrentStateName);
		Assert.Null(new StateManager<string, int>(door.InClosedState, 0).History);
		Assert.Throws<ArgumentNullException>(() => new StateManager<string, int>(null, 0));
	}

	static string Name(Delegate state)
	{
		// The standard convention turns a handler such as InClosedState into the name Closed.
		return Utilities.GetStateName(state, Utilities.StandardStateHandlerNamingConvention);
	}

	[Fact]
	public void DiagramCountsEntriesAcrossHistories()
	{
		List<List<string>> histories = new List<List<string>> {
			new List<string> { "a", "b", "c" }, new List<string> { "a", "b" }, new List<string> { "x" }, null, new List<string>() };
		// Each distinct entry appears once, sorted, with its count. A leading * marks a first
		// entry and a trailing * a last one, and null and empty histories add nothing.
		Assert.Equal("*a (2)\r\n*x* (1)\r\nb (1)\r\nb* (1)\r\nc* (1)\r\n", Utilities.GetDiagramFromHistories(histories, true));
		Assert.Equal("*a\r\n*x*\r\nb\r\nb*\r\nc*\r\n", Utilities.GetDiagramFromHistories(histories, false));
		Assert.Equal("", Utilities.GetDiagramFromHistories(new List<List<string>>(), true));
	}
}
