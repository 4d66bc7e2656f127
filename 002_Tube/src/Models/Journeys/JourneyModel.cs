using Newtonsoft.Json;

namespace Tube.Models.Journeys
{
    /// <summary>
    /// A TfL journey planner result.
    /// </summary>
    public class JourneyModel
    {
        public Journey[] Journeys { get; set; }
        public string[] StopMessages { get; set; }

        public static JourneyModel FromJson(string json) => JsonConvert.DeserializeObject<JourneyModel>(json);
    }

    /// <summary>
    /// Duration comes in minutes. Changes, Stations and JourneyDetails are not in the result; the
    /// results view model fills them for display.
    /// </summary>
    public class Journey
    {
        public int Duration { get; set; }
        public Leg[] Legs { get; set; }

        public string Changes { get; set; }
        public int Stations { get; set; }
        public string JourneyDetails { get; set; }
    }

    public class Leg
    {
        public Instruction Instruction { get; set; }
        public StopPoint ArrivalPoint { get; set; }
        public Path Path { get; set; }
    }

    public class Instruction
    {
        public string Detailed { get; set; }
    }

    public class Path
    {
        public StopPoint[] StopPoints { get; set; }
    }

    public class StopPoint
    {
        public string CommonName { get; set; }
    }
}
