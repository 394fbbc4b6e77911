/*
 * Builds a shared automaton of states from every pattern requirement of a schedule model, with
 * transitions keyed by day and day-state test, then scores an employee's schedule by running that
 * automaton over the assigned shifts day by day. The constructor places each pattern at each
 * allowed start day through AddRequirement and AddPatternAt, interning transitions, matches and
 * their arrays in temporary dictionaries that are dropped once building ends. PenaltyUpTo advances
 * a frontier of live states from one day to the next and keeps per-requirement match counts in
 * that frontier. When storing, it writes each day's frontier into the schedule's
 * WorkloadCostTracker, so later calls can restart mid-range and stop once hashes show convergence.
 * CollectViolations and RenderHtml read the stored last frontier, so a storing Penalty pass must
 * come first.
 */
using System;
using System.Collections.Generic;
using Rostering;

namespace Rostering2
{
	internal partial class PatternCache : ConstraintBase
	{
		/// <summary>
		/// The model whose requirements, exposed as variables, define the patterns; indices into
		/// its variables are the requirement indices used by Match, the counts and the bindings.
		/// </summary>
		internal readonly ScheduleModel Source;

		/// <summary>
		/// One random key per state id, XORed into a frontier's StateHash so that frontiers holding
		/// the same states hash equal; it is sized after all states exist, so it covers every id.
		/// </summary>
		internal readonly int[] StateKeys;

		/// <summary>
		/// The root state is created with this id and sits in slot 0 of every frontier.
		/// </summary>
		internal const int RootStateId = 0;

		/// <summary>
		/// Number of counters each frontier keeps; above Frontier.MaxInlineCounts the frontiers
		/// switch from the inline buffer to a heap array.
		/// </summary>
		internal readonly int RequirementCount;

		/// <summary>
		/// One entry per ConditionalVar requirement, or null when there are none; PenaltyUpTo uses
		/// it to publish each one's outcome into the schedule's RuleFlags.
		/// </summary>
		private VariableBinding[] variableBindings;

		/// <summary>
		/// Next state id while building, and afterwards the total number of states; it sizes
		/// StateKeys and every frontier's state array.
		/// </summary>
		private int stateCount;

		private State rootState;

		internal override string Name()
		{
			return "Patterns";
		}

		internal override string DisplayName()
		{
			return "Patterns";
		}

		internal override string Category()
		{
			return "Patterns";
		}

		internal int GetStateCount()
		{
			return this.stateCount;
		}

		/// <summary>
		/// WorkloadCostTracker places this state in slot 0 of each stored frontier.
		/// </summary>
		internal State GetRootState()
		{
			return this.rootState;
		}

		/// <summary>
		/// Order matters: dayCount must be set before the root State is created and before
		/// AddRequirement runs, and StateKeys and the scratch frontiers can only be sized once all
		/// patterns are added and stateCount is final.
		/// </summary>
		internal PatternCache(ScheduleModel model)
		{
			this.Source = model;
			this.shiftCount = model.Calendar.ShiftTypeCount();
			this.dayCount = model.Calendar.DayCount;
			int requirementCount = model.VariableCount;
			this.RequirementCount = requirementCount;
			this.rootState = new State(0, this.dayCount);
			this.stateCount = 1;
			// These interning maps exist only during building; AddPatternAt dereferences them, so
			// it cannot run after the constructor nulls them.
			this.transitionCache = new Dictionary<Transition, Transition>();
			this.matchCache = new Dictionary<Match, Match>();
			this.transitionSetCache = new Dictionary<Key<Transition>, Key<Transition>>();
			this.matchSetCache = new Dictionary<Key<Match>, Key<Match>>();
			// ConditionalVar requirements are counted in the same pass so that the bindings array
			// can be sized exactly.
			int variableCount = 0;
			for (int i = 0; i < model.VariableCount; i++)
			{
				PatternRequirement requirement = model.GetVariable(i);
				this.AddRequirement(i);
				if (requirement.Function == RosterConstraint.ConstraintKind.ConditionalVar)
				{
					variableCount++;
				}
			}
			this.variableBindings = null;
			if (variableCount > 0)
			{
				this.variableBindings = new VariableBinding[variableCount];
				int bindingIndex = 0;
				for (int i = 0; i < model.VariableCount; i++)
				{
					PatternRequirement requirement = model.GetVariable(i);
					if (requirement.Function == RosterConstraint.ConstraintKind.ConditionalVar)
					{
						// The requirement's Notes name the rule it drives; FindVariableIndex maps
						// that name to the RuleFlags slot written after each penalty evaluation.
						int ruleIndex = model.FindVariableIndex(requirement.Notes);
						this.variableBindings[bindingIndex] = new VariableBinding(ruleIndex, i, requirement);
						bindingIndex++;
					}
				}
			}
			this.StateKeys = new int[this.stateCount];
			for (int i = 0; i < this.stateCount; i++)
			{
				// Random keys make it unlikely that two different state sets XOR to the same hash,
				// which the convergence test in PenaltyUpTo depends on.
				this.StateKeys[i] = Calendar.Rng.Next(0, int.MaxValue);
			}
			// Two scratch frontiers let a non-storing evaluation alternate between them, so the
			// frontier being read is never the one being written; each holds only the root at
			// first.
			this.frontierA = new Frontier(this.stateCount, requirementCount);
			this.frontierA.States[0] = this.rootState;
			this.frontierA.Size = 1;
			this.frontierA.StateHash = 0;
			this.frontierB = new Frontier(this.stateCount, requirementCount);
			this.frontierB.States[0] = this.rootState;
			this.frontierB.Size = 1;
			this.frontierB.StateHash = 0;
			// Building is done; the interned objects stay reachable from the states, and the maps
			// are released.
			this.transitionCache.Clear();
			this.transitionCache = null;
			this.matchCache.Clear();
			this.matchCache = null;
			this.transitionSetCache.Clear();
			this.transitionSetCache = null;
			this.matchSetCache.Clear();
			this.matchSetCache = null;
		}

		/// <summary>
		/// Enumerates each allowed start day of each of the requirement's patterns, requiring the
		/// whole pattern to fit inside FirstDay..LastDay, and adds one automaton path per start.
		/// </summary>
		private void AddRequirement(int requirementIndex)
		{
			PatternRequirement requirement = this.Source.GetVariable(requirementIndex);
			int firstDay = requirement.FirstDay;
			int lastDay = requirement.LastDay;
			for (int i = 0; i < requirement.Patterns.Count; i++)
			{
				DayPattern pattern = requirement.Patterns[i];
				int length = pattern.DayCount;
				if (pattern.StartType == DayPattern.StartDayType.AnyDay)
				{
					// Every start day is used. Example: with FirstDay 0, LastDay 6 and a 3-day
					// pattern, the test day + 2 <= 6 gives starts 0 to 4.
					for (int day = firstDay; day + length - 1 <= lastDay; day++)
					{
						this.AddPatternAt(requirementIndex, i, day);
					}
				}
				else if (pattern.StartType == DayPattern.StartDayType.Weekday)
				{
					// Starts at StartValue and steps a week at a time, skipping starts before
					// FirstDay. Example: StartValue 2, FirstDay 5, LastDay 20, length 3: 2 is
					// skipped, 9 and 16 are added, and 23 fails the fit test.
					for (int day = pattern.StartValue; day + length - 1 <= lastDay; day += 7)
					{
						if (day >= firstDay)
						{
							this.AddPatternAt(requirementIndex, i, day);
						}
					}
				}
				else if (pattern.StartType == DayPattern.StartDayType.Date || pattern.StartType == DayPattern.StartDayType.DayIndex)
				{
					// A single fixed start, added only if the whole pattern lies within the
					// requirement's range.
					int day = pattern.StartValue;
					if (day >= firstDay && day + length - 1 <= lastDay)
					{
						this.AddPatternAt(requirementIndex, i, day);
					}
				}
				else
				{
					// A pattern with any other start type only logs a warning and contributes no
					// path.
					ConsoleWriter.WriteLine("Warning: Unknown StartDayType: " + pattern.StartType.ToString());
				}
			}
		}

		/// <summary>
		/// Walks from the root one pattern day at a time, following an existing transition on the
		/// absolute day when its test matches and creating one otherwise. It then records a Match
		/// for this requirement and pattern on the final state, under the pattern's last day.
		/// </summary>
		private void AddPatternAt(int requirementIndex, int patternIndex, int startDay)
		{
			PatternRequirement requirement = this.Source.GetVariable(requirementIndex);
			DayPattern pattern = requirement.Patterns[patternIndex];
			State state = this.rootState;
			for (int offset = 0; offset < pattern.Days.Length; offset++)
			{
				int day = startDay + offset;
				int value;
				// Value is the shift type index for Single and NotSingle and the shift group index
				// for AnyOf and NoneOf; other day states carry -1, which FindTransition ignores.
				if (pattern.Days[offset] == DayPattern.DayState.Single || pattern.Days[offset] == DayPattern.DayState.NotSingle)
				{
					value = pattern.Singles[offset].Index;
				}
				else if (pattern.Days[offset] == DayPattern.DayState.AnyOf || pattern.Days[offset] == DayPattern.DayState.NoneOf)
				{
					value = pattern.Groups[offset].Index;
				}
				else
				{
					value = -1;
				}
				State next = this.FindTransition(day, pattern.Days[offset], value, state);
				if (next == null)
				{
					// With no edge on this day, the same test from this state on any other day is
					// looked for and its target reused, so one pattern placed at different start
					// days walks through the same chain of states instead of a new chain per day.
					for (int otherDay = 0; otherDay < this.dayCount; otherDay++)
					{
						if (otherDay != day)
						{
							next = this.FindTransition(otherDay, pattern.Days[offset], value, state);
							if (next != null)
							{
								break;
							}
						}
					}
					if (next == null)
					{
						// No reuse is possible, so a fresh state gets the next id.
						next = new State(this.stateCount, this.dayCount);
						this.stateCount++;
					}
					Transition transition = null;
					Transition candidate = new Transition(next, pattern.Days[offset], value);
					// An equal transition (same target, day state and value) built earlier is
					// shared instead of the new one.
					this.transitionCache.TryGetValue(candidate, out transition);
					if (transition == null)
					{
						transition = candidate;
						this.transitionCache.Add(candidate, candidate);
					}
					// The array is copied rather than grown in place because an interned array may
					// be shared by other states and days.
					Transition[] existing = state.Transitions[day];
					Transition[] extended = null;
					if (existing == null)
					{
						extended = new Transition[]
						{
							transition
						};
					}
					else
					{
						extended = new Transition[existing.Length + 1];
						for (int n = 0; n < existing.Length; n++)
						{
							extended[n] = existing[n];
						}
						extended[extended.Length - 1] = transition;
					}
					// The extended array is interned by content regardless of order, since Key
					// compares items as a set of references, so states with the same outgoing
					// transitions on a day share one array.
					Key<Transition> key = new Key<Transition>(extended);
					Key<Transition> cachedKey = null;
					this.transitionSetCache.TryGetValue(key, out cachedKey);
					if (cachedKey != null)
					{
						state.Transitions[day] = cachedKey.Items;
					}
					else
					{
						state.Transitions[day] = extended;
						this.transitionSetCache.Add(key, key);
					}
					// A state with an outgoing transition is no longer a leaf, so evaluation keeps
					// it in the frontier.
					state.IsLeaf = false;
					state = next;
				}
				else
				{
					state = next;
				}
			}
			// The Match is interned the same way: one object per requirement and pattern pair,
			// whatever the start day.
			Match match = null;
			Match candidateMatch = new Match(requirementIndex, patternIndex, requirement);
			this.matchCache.TryGetValue(candidateMatch, out match);
			if (match == null)
			{
				match = candidateMatch;
				this.matchCache.Add(candidateMatch, candidateMatch);
			}
			// Matches are filed under the absolute last day, so evaluation finds them when the
			// frontier reaches this state on that day. Example: start 4 with a 3-day pattern gives
			// endDay 6.
			int endDay = startDay + pattern.DayCount - 1;
			Match[] existingMatches = state.Matches[endDay];
			Match[] extendedMatches = null;
			if (existingMatches == null)
			{
				extendedMatches = new Match[]
				{
					match
				};
			}
			else
			{
				extendedMatches = new Match[existingMatches.Length + 1];
				for (int n = 0; n < existingMatches.Length; n++)
				{
					extendedMatches[n] = existingMatches[n];
				}
				extendedMatches[extendedMatches.Length - 1] = match;
			}
			Key<Match> matchKey = new Key<Match>(extendedMatches);
			Key<Match> cachedMatchKey = null;
			this.matchSetCache.TryGetValue(matchKey, out cachedMatchKey);
			if (cachedMatchKey != null)
			{
				state.Matches[endDay] = cachedMatchKey.Items;
			}
			else
			{
				state.Matches[endDay] = extendedMatches;
				this.matchSetCache.Add(matchKey, matchKey);
			}
			// Lets evaluation skip the Matches lookup for states that end no pattern.
			state.HasMatches = true;
		}

		/// <summary>
		/// Returns the target of the first transition from `from` on this day with the same day
		/// state; the four value-carrying states must also have the same Value. Returns null when
		/// there is no such transition or the day has none.
		/// </summary>
		private State FindTransition(int day, DayPattern.DayState dayState, int value, State from)
		{
			Transition[] transitions = from.Transitions[day];
			if (transitions == null)
			{
				return null;
			}
			for (int i = 0; i < transitions.Length; i++)
			{
				Transition transition = transitions[i];
				if (transition.DayState == dayState)
				{
					if (transition.DayState == DayPattern.DayState.AnyOf || transition.DayState == DayPattern.DayState.NoneOf || transition.DayState == DayPattern.DayState.Single || transition.DayState == DayPattern.DayState.NotSingle)
					{
						if (transition.Value == value)
						{
							return transition.Target;
						}
					}
					else
					{
						return transition.Target;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Full-calendar storing evaluation, which refreshes every stored frontier for this
		/// schedule.
		/// </summary>
		internal override double Penalty(EmployeeSchedule schedule)
		{
			return this.PenaltyUpTo(schedule, 0, schedule.Person.Calendar.DayCount - 1, true, false, 0.0);
		}

		/// <summary>
		/// Evaluates from firstDay with no early cut-off; lastDay only controls when convergence
		/// may end the walk.
		/// </summary>
		internal override double PenaltyForRange(EmployeeSchedule schedule, int firstDay, int lastDay, bool store)
		{
			return this.PenaltyUpTo(schedule, firstDay, lastDay, store, false, 0.0);
		}

		/// <summary>
		/// Restarts from the stored frontier for firstDay, steps each later day through the
		/// automaton and returns the sum of every requirement's Scores[count] from the final
		/// counts. With stopEarly it may instead return the running Maximize penalty as soon as
		/// that reaches limit. In storing mode each new frontier overwrites the stored one;
		/// otherwise scratch frontiers are used and stored data is left unchanged.
		/// </summary>
		internal override double PenaltyUpTo(EmployeeSchedule schedule, int firstDay, int lastDay, bool store, bool stopEarly, double limit)
		{
			Calendar calendar = schedule.Person.Calendar;
			// With combination rules a day may hold several shifts, so the tests read
			// AssignedFlags instead of the single value in Assignments.
			bool multipleShifts = schedule.Person.HasCombinationRules;
			int shiftCount = this.shiftCount;
			Frontier[] frontiers = schedule.WorkloadCosts.Frontiers;
			Frontier current = frontiers[firstDay];
			bool converged = false;
			ActiveShiftList active = null;
			if (multipleShifts)
			{
				// Built only when several shifts per day are possible; it caches that day's
				// assigned shift types for the group tests.
				active = new ActiveShiftList(shiftCount);
			}
			// Frontiers has DayCount + 1 entries, and frontiers[d] holds the states before day d,
			// so processing day writes frontiers[day + 1].
			for (int day = firstDay; day < frontiers.Length - 1; day++)
			{
				Frontier previous = current;
				// Read before current may alias frontiers[day + 1] in storing mode; these are the
				// hashes left by the previous pass, used by the convergence test.
				int storedStateHash = frontiers[day + 1].StateHash;
				int storedCountHash = frontiers[day + 1].CountHash;
				if (store)
				{
					current = frontiers[day + 1];
				}
				else
				{
					// The toggle is a field, so it persists across calls, and successive days
					// alternate, so previous is never the frontier about to be reset.
					if (this.useFirstFrontier)
					{
						current = this.frontierA;
					}
					else
					{
						current = this.frontierB;
					}
					this.useFirstFrontier = !this.useFirstFrontier;
				}
				// Size 1 keeps only the root in slot 0, so a new pattern occurrence can begin on
				// every day. StateHash restarts at 0 because the root is never hashed, while
				// counts, their hash and the running penalty carry over from the previous day.
				current.Size = 1;
				current.StateHash = 0;
				current.CountHash = previous.CountHash;
				current.Penalty = previous.Penalty;
				// Small requirement sets keep counts in the inline fixed buffer, which is copied
				// here by struct assignment; larger sets copy the heap array element by element.
				if (current.Counts == null)
				{
					current.InlineCounts = previous.InlineCounts;
				}
				else
				{
					for (int i = 0; i < current.Counts.Length; i++)
					{
						current.Counts[i] = previous.Counts[i];
					}
				}
				int shift = schedule.Assignments[day];
				// An assignment equal to shiftCount means the day is off. Example: with 4 shift
				// types, value 4 is off and 0 to 3 are working shifts.
				bool isOff = shift == shiftCount;
				if (active != null)
				{
					// The shift list is rebuilt lazily, at most once per day, and only when a
					// group test needs it.
					active.Reset();
				}
				for (int s = 0; s < previous.Size; s++)
				{
					Transition[] transitions = previous.States[s].Transitions[day];
					if (transitions != null)
					{
						for (int t = 0; t < transitions.Length; t++)
						{
							Transition transition = transitions[t];
							bool matched = false;
							switch (transition.DayState)
							{
							case DayPattern.DayState.Off:
								if (isOff)
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.On:
								if (!isOff)
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.Either:
								matched = true;
								break;
							// AssignedFlags is laid out day by day: the index is day * shiftCount
							// + type, so day 3 and type 2 with 4 types give 14.
							case DayPattern.DayState.Single:
								if (!multipleShifts)
								{
									if (transition.Value == shift)
									{
										matched = true;
									}
								}
								else if (schedule.AssignedFlags[day * shiftCount + transition.Value])
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.NotSingle:
								if (!multipleShifts)
								{
									if (transition.Value != shift)
									{
										matched = true;
									}
								}
								else if (!schedule.AssignedFlags[day * shiftCount + transition.Value])
								{
									matched = true;
								}
								break;
							// AnyOf never matches an off day, while NoneOf always does.
							case DayPattern.DayState.AnyOf:
								if (!isOff)
								{
									if (!multipleShifts)
									{
										if (calendar.IsInGroup(transition.Value, shift))
										{
											matched = true;
										}
									}
									else
									{
										if (!active.IsFilled)
										{
											active.Fill(schedule, day, shiftCount);
										}
										for (int a = 0; a < active.Shifts.Count; a++)
										{
											if (calendar.IsInGroup(transition.Value, active.Shifts[a]))
											{
												matched = true;
												break;
											}
										}
									}
								}
								break;
							case DayPattern.DayState.NoneOf:
								if (isOff)
								{
									matched = true;
								}
								else if (!multipleShifts)
								{
									if (!calendar.IsInGroup(transition.Value, shift))
									{
										matched = true;
									}
								}
								else
								{
									if (!active.IsFilled)
									{
										active.Fill(schedule, day, shiftCount);
									}
									bool inGroup = false;
									for (int a = 0; a < active.Shifts.Count; a++)
									{
										if (calendar.IsInGroup(transition.Value, active.Shifts[a]))
										{
											inGroup = true;
											break;
										}
									}
									if (!inGroup)
									{
										matched = true;
									}
								}
								break;
							}
							if (matched)
							{
								State target = transition.Target;
								// Only matches ending on this day count, because AddPatternAt
								// filed them under the pattern's last day.
								if (target.HasMatches)
								{
									Match[] matches = target.Matches[day];
									if (matches != null)
									{
										for (int mi = 0; mi < matches.Length; mi++)
										{
											Match match = matches[mi];
											PatternRequirement requirement = match.Requirement;
											int count = (current.Counts == null) ? current.InlineCounts.Get(match.RequirementIndex) : current.Counts[match.RequirementIndex];
											// A Maximize ConditionalVar stops counting once count
											// exceeds MatchCount, so its count tops out at
											// MatchCount + 1; with MatchCount 2, increments from
											// 0, 1 and 2 are allowed and the count ends at 3. All
											// other requirements count every match.
											if (requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar || requirement.MatchMode != RosterConstraint.OptimizationSense.Maximize || count <= requirement.MatchCount)
											{
												// CountHash holds one seed per counter for its
												// current value: the old value's seed is XORed out,
												// with none for 0, and the new value's seed is XORed
												// in. Example: going from 1 to 2 removes Seeds[1]
												// and adds Seeds[2].
												if (count > 0)
												{
													current.CountHash ^= requirement.Seeds[count];
												}
												current.CountHash ^= requirement.Seeds[count + 1];
												if (current.Counts == null)
												{
													ref InlineCounts inline = ref current.InlineCounts;
													int index = match.RequirementIndex;
													int value = inline.Get(index);
													inline.Set(index, value + 1);
												}
												else
												{
													current.Counts[match.RequirementIndex]++;
												}
												// The running penalty tracks only Maximize
												// requirements, swapping Scores[count] for
												// Scores[count + 1]; once it reaches limit, the call
												// returns that partial figure at once and leaves the
												// frontiers of later days untouched.
												if (stopEarly && requirement.MatchMode == RosterConstraint.OptimizationSense.Maximize)
												{
													if (count > 0)
													{
														double previousScore = requirement.Scores[count];
														current.Penalty -= previousScore;
													}
													double score = requirement.Scores[count + 1];
													current.Penalty += score;
													if (global::ELTERO.NRP.Core.Dbl.GE(current.Penalty, limit))
													{
														return current.Penalty;
													}
												}
											}
										}
									}
								}
								// Leaf states are dropped because they have no transitions on any
								// day; each kept state's key is XORed into StateHash.
								if (!target.IsLeaf)
								{
									current.States[current.Size] = target;
									current.Size++;
									current.StateHash ^= this.StateKeys[target.Id];
								}
							}
						}
					}
				}
				// Once past lastDay, matching state and count hashes are taken to mean this
				// frontier equals the one the previous pass stored, so the remaining days would
				// repeat it and the stored last frontier already holds the final counts.
				if (day + 1 > lastDay && storedStateHash == current.StateHash && storedCountHash == current.CountHash)
				{
					converged = true;
					break;
				}
			}
			double total = 0.0;
			Frontier final;
			// After a storing pass or convergence, the stored last frontier holds the final
			// counts; otherwise the last scratch frontier does, because the loop reached the final
			// day.
			if (store || converged)
			{
				final = frontiers[frontiers.Length - 1];
			}
			else
			{
				final = current;
			}
			// Scores is indexed by match count, so each requirement's array needs an entry for
			// every count it can reach.
			for (int i = 0; i < this.Source.VariableCount; i++)
			{
				int count = final.GetCount(i);
				total += this.Source.GetVariable(i).Scores[count];
			}
			// Each ConditionalVar requirement's outcome is published into the schedule's rule
			// flags, at the slot found in the constructor.
			if (this.variableBindings != null)
			{
				for (int i = 0; i < this.variableBindings.Length; i++)
				{
					VariableBinding binding = this.variableBindings[i];
					int count = final.GetCount(binding.RequirementIndex);
					bool violated = binding.Requirement.IsCountViolated(count);
					// The flag is set when the requirement's count is satisfied.
					schedule.RuleFlags[binding.RuleIndex] = !violated;
				}
			}
			return total;
		}

		/// <summary>
		/// Recomputes the stored frontiers with a full storing Penalty pass, then replays the whole
		/// calendar on the scratch frontiers only to locate matches of violated requirements;
		/// counts come from the stored last frontier. It sets HardViolations and, when withDetails
		/// is true, returns an XML fragment of the violations, otherwise null.
		/// </summary>
		internal override string CollectViolations(EmployeeSchedule schedule, bool withDetails)
		{
			this.Penalty(schedule);
			Calendar calendar = schedule.Person.Calendar;
			bool multipleShifts = schedule.Person.HasCombinationRules;
			int shiftCount = calendar.ShiftTypeCount();
			int dayCount = calendar.DayCount;
			WorkloadCostTracker costs = schedule.WorkloadCosts;
			Frontier[] frontiers = costs.Frontiers;
			int startDay = 0;
			// A local toggle, independent of the one PenaltyUpTo keeps, alternates the scratch
			// frontiers.
			bool useFirst = true;
			Frontier current = frontiers[startDay];
			// IsCountViolated returning true is treated as a violation here and in the HTML
			// table; a Hard requirement adds one to the count for each such requirement.
			costs.HardViolations = 0;
			int requirementCount = this.Source.VariableCount;
			System.Text.StringBuilder[] matchCells = null;
			if (withDetails)
			{
				matchCells = new System.Text.StringBuilder[requirementCount];
				for (int i = 0; i < matchCells.Length; i++)
				{
					matchCells[i] = new System.Text.StringBuilder();
				}
			}
			for (int day = startDay; day < dayCount; day++)
			{
				Frontier previous = current;
				if (useFirst)
				{
					current = this.frontierA;
				}
				else
				{
					current = this.frontierB;
				}
				useFirst = !useFirst;
				current.Size = 1;
				int shift = schedule.Assignments[day];
				bool isOff = shift == shiftCount;
				// The replay tracks states only; counts and hashes are not maintained here.
				for (int s = previous.Size - 1; s >= 0; s--)
				{
					Transition[] transitions = previous.States[s].Transitions[day];
					if (transitions != null)
					{
						for (int t = 0; t < transitions.Length; t++)
						{
							Transition transition = transitions[t];
							bool matched = false;
							switch (transition.DayState)
							{
							case DayPattern.DayState.Off:
								if (isOff)
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.On:
								if (!isOff)
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.Either:
								matched = true;
								break;
							case DayPattern.DayState.Single:
								if (!multipleShifts)
								{
									if (transition.Value == shift)
									{
										matched = true;
									}
								}
								else if (schedule.AssignedFlags[day * shiftCount + transition.Value])
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.NotSingle:
								if (!multipleShifts)
								{
									if (transition.Value != shift)
									{
										matched = true;
									}
								}
								else if (!schedule.AssignedFlags[day * shiftCount + transition.Value])
								{
									matched = true;
								}
								break;
							case DayPattern.DayState.AnyOf:
								if (!isOff)
								{
									if (!multipleShifts)
									{
										if (calendar.IsInGroup(transition.Value, shift))
										{
											matched = true;
										}
									}
									else
									{
										// The group's member types are checked directly against
										// the day's flags instead of through the cached shift
										// list, which gives the same outcome as the test in
										// PenaltyUpTo.
										ShiftGroup group = calendar.GetShiftGroup(transition.Value);
										for (int g = 0; g < group.ShiftTypes.Length; g++)
										{
											if (schedule.AssignedFlags[day * shiftCount + group.ShiftTypes[g].Index])
											{
												matched = true;
												break;
											}
										}
									}
								}
								break;
							case DayPattern.DayState.NoneOf:
								if (isOff)
								{
									matched = true;
								}
								else if (!multipleShifts)
								{
									if (!calendar.IsInGroup(transition.Value, shift))
									{
										matched = true;
									}
								}
								else
								{
									ShiftGroup group = calendar.GetShiftGroup(transition.Value);
									bool inGroup = false;
									for (int g = 0; g < group.ShiftTypes.Length; g++)
									{
										if (schedule.AssignedFlags[day * shiftCount + group.ShiftTypes[g].Index])
										{
											inGroup = true;
											break;
										}
									}
									if (!inGroup)
									{
										matched = true;
									}
								}
								break;
							}
							if (matched)
							{
								State target = transition.Target;
								if (withDetails && target.HasMatches)
								{
									Match[] matches = target.Matches[day];
									if (matches != null)
									{
										for (int mi = 0; mi < matches.Length; mi++)
										{
											Match match = matches[mi];
											PatternRequirement requirement = match.Requirement;
											if (requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar)
											{
												// The violation test uses the final count, so every
												// match of a violated requirement is listed, on
												// whichever day it ended.
												int count = frontiers[frontiers.Length - 1].GetCount(match.RequirementIndex);
												if (requirement.IsCountViolated(count))
												{
													DayPattern pattern = requirement.Patterns[match.PatternIndex];
													// The cells span the pattern from its first to its
													// last day, clipped at day 0. Example: a 3-day
													// pattern ending on day 5 lists cells 3, 4 and 5.
													int firstCell = day - pattern.DayCount + 1;
													if (firstCell < 0)
													{
														firstCell = 0;
													}
													if (firstCell <= day)
													{
														matchCells[match.RequirementIndex].Append("<Cells>");
														for (int cell = firstCell; cell <= day; cell++)
														{
															matchCells[match.RequirementIndex].Append("<Cell>" + cell.ToString() + "</Cell>");
														}
														matchCells[match.RequirementIndex].Append("</Cells>");
													}
												}
											}
										}
									}
								}
								if (!target.IsLeaf)
								{
									current.States[current.Size] = target;
									current.Size++;
								}
							}
						}
					}
				}
			}
			Frontier final = frontiers[frontiers.Length - 1];
			for (int r = 0; r < this.Source.VariableCount; r++)
			{
				PatternRequirement requirement = this.Source.GetVariable(r);
				// Only Constraint requirements add to HardViolations; soft and variable
				// requirements do not.
				if (requirement.Function == RosterConstraint.ConstraintKind.Constraint)
				{
					int count = final.GetCount(r);
					if (requirement.IsCountViolated(count))
					{
						costs.HardViolations++;
					}
				}
			}
			if (withDetails)
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				for (int r = 0; r < this.Source.VariableCount; r++)
				{
					PatternRequirement requirement = this.Source.GetVariable(r);
					// ConditionalVar requirements are never reported as violations; their outcome
					// goes to the rule flags instead.
					if (requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar)
					{
						int count = final.GetCount(r);
						if (requirement.IsCountViolated(count))
						{
							string minMax = RosterConstraint.DescribeObjective(requirement.MatchMode);
							stringBuilder.Append("<Violation><Label>" + XmlText.EscapeXml(requirement.Description) + "</Label><Count minmax=\"" + minMax + "\" tgt=\"" + requirement.MatchCount.ToString() + "\">" + count.ToString() + "</Count>");
							double penalty = 0.0;
							// Hard constraints are reported with weight and penalty 0; other kinds
							// show Scores[count] and the requirement's weight.
							if (requirement.Function != RosterConstraint.ConstraintKind.Constraint)
							{
								penalty = requirement.Scores[count];
							}
							double weight = (requirement.Function != RosterConstraint.ConstraintKind.Constraint) ? requirement.Weight : 0.0;
							stringBuilder.Append("<WeightFunction weight=\"" + Calendar.Format(weight) + "\">" + RosterConstraint.DescribeKind(requirement.Function) + "</WeightFunction>");
							stringBuilder.Append("<Penalty>" + Calendar.Format(penalty) + "</Penalty>");
							stringBuilder.Append("<Matches>");
							if (matchCells[r].Length > 0)
							{
								stringBuilder.Append(matchCells[r].ToString());
							}
							stringBuilder.Append("</Matches></Violation>");
						}
					}
				}
				return stringBuilder.ToString();
			}
			return null;
		}

		/// <summary>
		/// Returns the figure from the last CollectViolations call on this schedule; nothing is
		/// recomputed here.
		/// </summary>
		internal override int ViolationCount(EmployeeSchedule schedule)
		{
			return schedule.WorkloadCosts.HardViolations;
		}

		/// <summary>
		/// Renders an HTML table with one row per pattern of each requirement. The first row of a
		/// requirement carries the satisfied mark, the description and the final match count from
		/// the stored last frontier, each spanned over that requirement's pattern rows.
		/// </summary>
		internal override string RenderHtml(EmployeeSchedule schedule)
		{
			if (this.Source.VariableCount == 0)
			{
				return "";
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			int maxLength = 0;
			for (int i = 0; i < this.Source.VariableCount; i++)
			{
				PatternRequirement requirement = this.Source.GetVariable(i);
				for (int k = 0; k < requirement.Patterns.Count; k++)
				{
					if (requirement.Patterns[k].DayCount > maxLength)
					{
						maxLength = requirement.Patterns[k].DayCount;
					}
				}
			}
			// One column for the start day plus one per day of the longest pattern keeps every
			// pattern row aligned. Example: a longest pattern of 5 days gives 6 columns.
			int columnCount = maxLength + 1;
			stringBuilder.Append("<table cellpadding=\"2\" cellspacing=\"0\" class=\"cnstTbl\" border=\"0\"><tr class=\"cnstHdr\"><td rowspan=\"2\" class=\"cnstHdrCell\">Satisfied</td><td rowspan=\"2\" class=\"cnstHdrCell\">Pattern matches</td><td style=\"border-width: 0px 0px 1px 1px;\" class=\"cnstHdrCell\" colspan=\"" + columnCount.ToString() + "\">Patterns</td><td rowspan=\"2\" class=\"cnstHdrCell\">Matched</td></tr><tr class=\"cnstHdr\">");
			stringBuilder.Append("<td style=\"border-width: 1px 0px 0px 1px;\" class=\"cnstHdrCell\">Start day</td>");
			for (int l = 1; l <= maxLength; l++)
			{
				stringBuilder.Append("<td style=\"width:24px; text-align: center; border-width: 0px\">" + l.ToString() + "</td>");
			}
			stringBuilder.Append("</tr>");
			Frontier[] frontiers = schedule.WorkloadCosts.Frontiers;
			Frontier final = frontiers[frontiers.Length - 1];
			for (int i = 0; i < this.Source.VariableCount; i++)
			{
				PatternRequirement requirement = this.Source.GetVariable(i);
				int patternCount = requirement.Patterns.Count;
				int count = final.GetCount(i);
				bool violated = requirement.IsCountViolated(count);
				string rowSpan = "";
				if (patternCount > 1)
				{
					rowSpan = " rowspan=\"" + patternCount.ToString() + "\" ";
				}
				string patternLabel = "of pattern: ";
				if (requirement.Patterns.Count > 1)
				{
					patternLabel = "of patterns: ";
				}
				stringBuilder.Append("<tr>");
				string limitLabel;
				if (requirement.MatchMode == RosterConstraint.OptimizationSense.Maximize)
				{
					limitLabel = "Max";
				}
				else
				{
					limitLabel = "Min";
				}
				System.Text.StringBuilder description = new System.Text.StringBuilder("");
				if (requirement.Description != null && requirement.Description != "")
				{
					description.Append(requirement.Description + "<br/>");
				}
				string matchLabel = "matches";
				if (requirement.MatchCount == 1)
				{
					matchLabel = "match";
				}
				description.Append(limitLabel + " <span>" + requirement.MatchCount.ToString() + "</span> " + matchLabel + " between days <span>");
				description.Append(requirement.FirstDay.ToString() + "</span>-<span>" + requirement.LastDay.ToString() + "</span> " + patternLabel + "<br/>");
				if (requirement.Function == RosterConstraint.ConstraintKind.Constraint)
				{
					description.Append("[Hard constraint].");
				}
				else if (requirement.Function == RosterConstraint.ConstraintKind.ConditionalVar)
				{
					description.Append("[Variable, ID=<span class=\"var\">" + requirement.Notes + "</span>, Value=");
					if (violated)
					{
						description.Append("<span style=\"color:red\">False</span>");
					}
					else
					{
						description.Append("<span style=\"color: green;\">True</span>");
					}
					description.Append("].");
				}
				else
				{
					description.Append("[Soft constraint, weight=" + Calendar.Format(requirement.Weight) + ", function=" + RosterConstraint.DescribeKind(requirement.Function) + "].");
				}
				stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\" " + rowSpan + ">");
				// Variables show no tick or cross; their True/False value appears in the
				// description instead.
				if (requirement.Function != RosterConstraint.ConstraintKind.ConditionalVar)
				{
					if (violated)
					{
						stringBuilder.Append("<span class=\"cnstCross\"></span>");
					}
					else
					{
						stringBuilder.Append("<span class=\"cnstTick\"></span>");
					}
				}
				stringBuilder.Append("</td><td class=\"ptrnTblCell\" " + rowSpan + ">" + description.ToString() + "</td>");
				stringBuilder.Append(requirement.Patterns[0].RenderRow(maxLength));
				string matchedText = count.ToString();
				// Under Maximize, a count at or above the target gets an escaped greater-or-equal
				// prefix, since for a ConditionalVar counting stops at MatchCount + 1 and the
				// number is only a lower bound.
				if (requirement.Function == RosterConstraint.ConstraintKind.ConditionalVar || requirement.Function == RosterConstraint.ConstraintKind.Constant)
				{
					if (requirement.MatchMode == RosterConstraint.OptimizationSense.Maximize && count >= requirement.MatchCount)
					{
						matchedText = "&gt;= " + matchedText;
					}
				}
				stringBuilder.Append("<td style=\"text-align : center;\" class=\"ptrnTblCell\" " + rowSpan + ">" + matchedText + "</td>");
				stringBuilder.Append("</tr>");
				for (int j = 1; j < requirement.Patterns.Count; j++)
				{
					stringBuilder.Append("<tr>" + requirement.Patterns[j].RenderRow(maxLength) + "</tr>");
				}
			}
			stringBuilder.Append("</table>");
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Number of shift types; an assignment equal to it means the day is off.
		/// </summary>
		private int shiftCount;

		/// <summary>
		/// Days in the calendar; every State's per-day arrays have this length.
		/// </summary>
		private int dayCount;

		private Frontier frontierA;

		private Frontier frontierB;

		/// <summary>
		/// Which scratch frontier PenaltyUpTo writes next; it flips on each non-storing day and
		/// keeps its value across calls.
		/// </summary>
		private bool useFirstFrontier = true;

		/// <summary>
		/// The interning maps are used only during construction and are null afterwards.
		/// </summary>
		private Dictionary<Transition, Transition> transitionCache;

		private Dictionary<Match, Match> matchCache;

		private Dictionary<Key<Transition>, Key<Transition>> transitionSetCache;

		private Dictionary<Key<Match>, Key<Match>> matchSetCache;

		/// <summary>
		/// A node of the automaton. Transitions[d] lists the edges tested on day d, and Matches[d]
		/// lists the patterns that end here when the state is reached on day d; both arrays may be
		/// shared with other states through interning, so they must not be changed in place.
		/// </summary>
		internal class State
		{
			internal State(int id, int dayCount)
			{
				this.Id = id;
				this.Transitions = new Transition[dayCount][];
				this.Matches = new Match[dayCount][];
				this.HasMatches = false;
			}

			/// <summary>
			/// Indexes StateKeys when the state is added to a frontier.
			/// </summary>
			internal readonly int Id;

			internal readonly Transition[][] Transitions;

			internal readonly Match[][] Matches;

			internal bool HasMatches;

			/// <summary>
			/// True until a transition is added; leaf states are not carried into the next
			/// frontier.
			/// </summary>
			internal bool IsLeaf = true;
		}

		/// <summary>
		/// Identifies one pattern of one requirement; equality ignores the start day, so one object
		/// serves every placement.
		/// </summary>
		internal class Match
		{
			internal Match(int requirementIndex, int patternIndex, PatternRequirement requirement)
			{
				this.RequirementIndex = requirementIndex;
				this.PatternIndex = patternIndex;
				this.Requirement = requirement;
				// Because + binds tighter than ^, this computes PatternIndex ^ (RequirementIndex +
				// 1000); pattern 1 of requirement 2 gives 1 ^ 1002 = 1003.
				this.hash = this.PatternIndex ^ this.RequirementIndex + 1000;
			}

			public override int GetHashCode()
			{
				return this.hash;
			}

			public override bool Equals(object obj)
			{
				if (obj == null || base.GetType() != obj.GetType())
				{
					return false;
				}
				Match other = (Match)obj;
				return other.RequirementIndex == this.RequirementIndex && other.PatternIndex == this.PatternIndex;
			}

			internal readonly PatternRequirement Requirement;

			internal readonly int RequirementIndex;

			internal readonly int PatternIndex;

			private int hash;
		}

		/// <summary>
		/// An edge tested on some day: DayState and Value select the shift test, and Target is the
		/// next state. Equality compares the target by reference.
		/// </summary>
		internal class Transition
		{
			internal Transition(State target, DayPattern.DayState dayState, int value)
			{
				this.Target = target;
				this.DayState = dayState;
				this.Value = value;
				// Parsed as (int)dayState ^ (value + 10) ^ (target.Id + 1000).
				this.hash = ((int)dayState ^ value + 10 ^ target.Id + 1000);
			}

			public override int GetHashCode()
			{
				return this.hash;
			}

			public override bool Equals(object obj)
			{
				if (obj == null || base.GetType() != obj.GetType())
				{
					return false;
				}
				Transition other = (Transition)obj;
				return other.Target == this.Target && other.DayState == this.DayState && other.Value == this.Value;
			}

			internal readonly DayPattern.DayState DayState;

			internal readonly int Value;

			internal readonly State Target;

			private int hash;
		}

		internal unsafe partial struct InlineCounts
		{
			/// <summary>
			/// Holds up to MaxInlineCounts counters inside the frontier itself, so copying a
			/// frontier's counts is a single struct copy.
			/// </summary>
			internal fixed int Values[256];
		}

		/// <summary>
		/// The set of live states before a given day, together with the per-requirement match
		/// counts, their hash, the state hash and the running Maximize penalty accumulated so far.
		/// Slot 0 holds the root.
		/// </summary>
		internal class Frontier
		{
			/// <summary>
			/// States is sized to the total state count; Counts is allocated only when the
			/// requirements exceed the inline buffer, and a null Counts selects InlineCounts.
			/// </summary>
			internal Frontier(int stateCapacity, int requirementCount)
			{
				this.States = new State[stateCapacity];
				if (requirementCount > MaxInlineCounts)
				{
					this.Counts = new int[requirementCount];
				}
			}

			internal int GetCount(int index)
			{
				if (this.Counts != null)
				{
					return this.Counts[index];
				}
				return this.InlineCounts.Get(index);
			}

			internal State[] States;

			internal int Size;

			internal int StateHash;

			internal int CountHash;

			internal int[] Counts;

			internal InlineCounts InlineCounts;

			internal double Penalty;

			internal const int MaxInlineCounts = 256;
		}

		/// <summary>
		/// Links a ConditionalVar requirement to the rule slot whose flag records whether its count
		/// is satisfied.
		/// </summary>
		internal class VariableBinding
		{
			internal VariableBinding(int ruleIndex, int requirementIndex, PatternRequirement requirement)
			{
				this.RuleIndex = ruleIndex;
				this.RequirementIndex = requirementIndex;
				this.Requirement = requirement;
			}

			internal readonly int RuleIndex;

			internal readonly int RequirementIndex;

			internal readonly PatternRequirement Requirement;
		}

		/// <summary>
		/// Wraps an array for use as a dictionary key with set semantics. The hash XORs the item
		/// hashes, and equality needs equal length with every item of the other array present, by
		/// reference, in this one, so order does not matter.
		/// </summary>
		internal class Key<T> where T : class
		{
			internal Key(T[] items)
			{
				this.Items = items;
				for (int i = 0; i < items.Length; i++)
				{
					this.hash ^= items[i].GetHashCode();
				}
			}

			public override int GetHashCode()
			{
				return this.hash;
			}

			public override bool Equals(object obj)
			{
				if (obj == null || base.GetType() != obj.GetType())
				{
					return false;
				}
				T[] other = ((Key<T>)obj).Items;
				if (other.Length != this.Items.Length)
				{
					return false;
				}
				for (int i = 0; i < other.Length; i++)
				{
					T item = other[i];
					bool found = false;
					for (int k = 0; k < this.Items.Length; k++)
					{
						if ((object)this.Items[k] == (object)item)
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						return false;
					}
				}
				return true;
			}

			internal T[] Items;

			private int hash;
		}

		/// <summary>
		/// Caches the shift types assigned on one day; a group test builds it on first use, and
		/// Reset invalidates it at the start of each day.
		/// </summary>
		private class ActiveShiftList
		{
			public ActiveShiftList(int capacity)
			{
				this.Shifts = new List<int>(capacity);
			}

			internal void Reset()
			{
				this.IsFilled = false;
			}

			internal void Fill(EmployeeSchedule schedule, int day, int shiftCount)
			{
				this.Shifts.Clear();
				int offset = day * shiftCount;
				for (int k = 0; k < shiftCount; k++)
				{
					if (schedule.AssignedFlags[offset + k])
					{
						this.Shifts.Add(k);
					}
				}
				this.IsFilled = true;
			}

			internal List<int> Shifts;

			internal bool IsFilled;
		}
	}
}
