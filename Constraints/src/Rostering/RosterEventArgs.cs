/*
 * Event data pairing a name with a roster; both are fixed at construction and exposed read-only.
 */
using Rostering2;
using System;

using ELTERO.NRP.Core;

namespace Rostering {
	public class RosterEventArgs : EventArgs {

		public String Name {
			
			get {
				return this.name;
			}
		}

		public Roster Roster {
			
			get {
				return this.roster;
			}
		}

		public RosterEventArgs( String name, Roster roster ) {
			this.name = name;
			this.roster = roster;
		}

		private readonly string name;
		private readonly Roster roster;
	}
}
