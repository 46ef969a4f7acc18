using System.Threading;
using ChuckCore.Model.Enums;

namespace ChuckCore.Model.Patterns
{
    public abstract class CPattern
    {
        #region Constructors
        protected CPattern(string patternName, PatternType type)
        {
            Name = patternName;
            // Ids come from DateTime.Now ticks, so they grow with creation time and double as
            // unique keys.
            Id = System.DateTime.Now.Ticks;
            PatternType = type;
            lock (_lockObject)
            {
                // If the clock has not passed the last issued Id (the same tick, or a clock set
                // back), the next Id after it is taken, so Ids stay strictly increasing across
                // threads without waiting for the clock.
                if (Id <= _lastId)
                {
                    Id = _lastId + 1;
                }
                _lastId = Id;
            }
        }

        /// <summary>
        /// This constructor assigns no Id, leaving it 0 until a serializer or caller sets it.
        /// </summary>
        protected CPattern(PatternType type)
        {
            PatternType = type;
        }

        protected CPattern()
        {
        }
        #endregion

        #region Fields
        static long _lastId;
        private string _patternName;
        private PatternType _patternType;
        private long _id;
        private static readonly object _lockObject = new object();
        public string Name
        {
            get { return _patternName; }
            set { _patternName = value; }
        }

        public PatternType PatternType
        {
            get { return _patternType; }
            set { _patternType = value; }
        }

        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }
        #endregion
    }
}
