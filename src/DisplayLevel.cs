/*
 * Turns a ViewLevel into a display label: Charting and AnalysisTechnique get spaced wording, and
 * any other level, such as Workspace, shows its enum name unchanged.
 */
using PerformanceCommon;

namespace PerformanceWindow
{
    class DisplayLevel
    {
        private ViewLevel _level;

        public DisplayLevel(ViewLevel level)
        {
            _level = level;
        }

        public string Level
        {
            get
            {
                string level = _level.ToString();

                switch (_level)
                {
                    case ViewLevel.Charting:
                        level = "Chart Analysis";
                        break;

                    case ViewLevel.AnalysisTechnique:
                        level = "Analysis Technique";
                        break;
                }

                return level;
            }
        }
    }
}
