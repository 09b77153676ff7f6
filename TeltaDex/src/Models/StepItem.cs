/*
 * Holds a ModelText string and a TitleSpace double; no logic.
 */
namespace TeltaDex.Models
{
    public class StepItem
    {
        public string ModelText { get; set; } 
        public double TitleSpace {get; set;} 
    }
}
