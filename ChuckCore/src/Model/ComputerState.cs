/*
 * Root state. The base parameterless constructor gives it an Id and leaves its own Computer null.
 */
namespace ChuckCore.Model
{
    public partial class ComputerState : AbstractState
    {
        public ComputerState()
        {
        }
    }
}
