using System.IO;
using System.Text;
using CoverGrid;
using ShiftSolver;

namespace RosterViewer.Tests.ShiftSolverEdits
{
    public class ShiftSolverEditTests
    {
        // Two days of four one-hour slots from 08:00: day 0 = slots 0-3, day 1 = slots 4-7.
        private const string Problem = "<ShiftSolverProblem><StartDate>2024-01-01</StartDate><Days>2</Days><DayStart>08:00</DayStart><SlotsPerDay>4</SlotsPerDay><SlotMinutes>60</SlotMinutes>"
            + "<Tasks><Task ID=\"T1\" Label=\"Desk\"/></Tasks><Contracts><Contract ID=\"C\"/></Contracts><Employees><Employee ID=\"E1\" Contract=\"C\"/></Employees></ShiftSolverProblem>";

        // Dragging a shift to another day in the day view keeps its time of day (the drop target
        // ShiftMenuActions works out with ResolveTimeOffset); a day outside the period has none.
        [Theory]
        [InlineData(0, 0, 2, 2)]
        [InlineData(0, 1, 2, 6)]
        [InlineData(0, 2, 1, -1)]
        public void MovingToAnotherDayKeepsTheTimeOfDay(int fromDay, int toDay, int slot, int expected)
        {
            RosterDays days = new ShiftProblemReader().Read(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(Problem))));

            Assert.Equal(expected, SolverAdapter.ResolveTimeOffset(fromDay, toDay, slot, days));
        }
    }
}
