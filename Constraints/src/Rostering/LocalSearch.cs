/*
 * Base class for the search drivers. It holds a shared evaluation counter, a seeded random source
 * and an adaptive interval for full roster recalculation; subclasses implement Recalculate.
 */
using Rostering2;

using System;
using System.Collections.Generic;

using ELTERO.NRP.Core;

namespace Rostering {

	public abstract class LocalSearch {

		public long EvaluationCount {
			
			get {
				return this.evaluationCount;
			}
			set {
				this.evaluationCount = value;
			}
		}

		protected LocalSearch() {
		}

		/// <summary>
		/// Unless forced, recalculates only after checkInterval new evaluations. It then halves the
		/// interval (minimum 1) when the recalculated total differs, or doubles it otherwise:
		/// 100000 becomes 50000 or 200000.
		/// </summary>
		internal void AdaptStep( Roster roster, bool force = false ) {
			if ( !force && this.evaluationCount - this.lastEvaluationCount < this.checkInterval ) {
				return;
			}
			this.lastEvaluationCount = this.evaluationCount;
			double penaltyBefore = roster.GetTotalPenalty();
			roster.Recalculate();
			double penaltyAfter = roster.GetTotalPenalty();

			if ( !force ) {
				if ( Dbl.NE( penaltyAfter, penaltyBefore ) ) {
					this.checkInterval /= 2;

					if ( this.checkInterval == 0 ) {
						this.checkInterval = 1;
					}
				} else {
					this.checkInterval *= 2;
				}
			}
		}

		/// <summary>
		/// Makes 3 × count random swaps of employee positions, keeping each schedule's Order equal
		/// to its index.
		/// </summary>
		internal void ShuffleAssignments( Roster roster ) {
			int count = roster.employees.Length;

			for ( int i = 0; i < count * 3; ++i ) {
				int first = this.random.Next( count );
				int second = this.random.Next( count );

				EmployeeSchedule schedule = roster.employees[first];
				roster.employees[first] = roster.employees[second];
				roster.employees[second].Order = first;
				roster.employees[second] = schedule;
				schedule.Order = second;
			}
		}

		internal void ShuffleItems<T>( IList<T> items ) {
			int remaining = items.Count;

			while ( remaining > 1 ) {
				int index = this.random.Next( remaining-- );
				T value = items[remaining];
				items[remaining] = items[index];
				items[index] = value;
			}
		}

		internal abstract void Recalculate( string caption, Roster roster, bool verbose, double limit = -1, bool force = false );

		internal long lastEvaluationCount;

		internal long evaluationCount;

		internal long checkInterval = 100000;

		/// <summary>
		/// The seed is fixed, so runs repeat the same random choices.
		/// </summary>
		internal Random random = new Random( 1 );
	}
}
