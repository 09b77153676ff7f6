/*
 * A plain data holder for one step of a step progress bar: its display name, its sort order, and a
 * spacing value that defaults to 8 when the constructor is not given one.
 */
namespace TeltaDex.Controls.StepProgressBar.Models
{
    /// <summary>
    /// 子项
    /// </summary>
   public class StepItem
    {
        public StepItem(string stepname, int stepOrder, double stepSpace=8)
        {
            StepName = stepname;
            StepOrder = stepOrder;
            StepSpace = stepSpace;
        }
        public string StepName { get; set; }
        /// <summary>
        /// 当前间隔
        /// </summary>
        public double StepSpace { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int StepOrder { get; set; }
    }
}
