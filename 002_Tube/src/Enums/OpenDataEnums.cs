/*
 * A class holding a private nested enum of train line names. The enum is visible only inside this
 * class.
 */
namespace Tube.Enums
{
    public class OpenDataEnums
    {
        public OpenDataEnums()
        {
        }

        enum TrainLines { Bakerloo, Central, Circle, District, Dlr, Hammersmith, Jubilee, Metropolitan, Northern, Overground, Piccadilly, Tfl, Tram, Victoria, Waterloo, }
    }
}
