using ChuckCore.Model.Patterns;

namespace ChuckCore.Model
{
    public partial class ComputerState
    {
        /// <summary>
        /// The computer is the root of the states and is found by no pattern.
        /// </summary>
        public override CPattern Pattern
        {
            get { return null; }
        }

        public override string GetSimpleName()
        {
            return System.Environment.MachineName;
        }
    }
}
