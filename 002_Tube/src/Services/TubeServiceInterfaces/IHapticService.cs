/*
 * Declares a single Execute call that takes a duration in milliseconds.
 */
namespace Tube.Services.TubeServiceInterfaces
{
    public interface IHapticService
    {
        void Execute(int milliSeconds);
    }
}
