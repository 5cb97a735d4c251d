using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Utility class implementing IQueryFilter interface.  Currently
    /// provides a MeetsCriteria() query by name.
    /// </summary>
    /// <typeparam name="TObject">Any object that support IValue interface
    /// </typeparam>
    public class QueryFilterBase<TObject> : IQueryFilter<TObject>
        where TObject : class
    {
        /// <summary>
        /// Meets criteria is a query that we would like to filter our objects 
        /// with.
        /// </summary>
        /// <param name="queryObject">Object for which to query</param>
        /// <returns>true if the object meets the criteria, false otherwise</returns>
        public virtual bool MeetsCriteria(TObject queryObject)
        {
            // A null object throws even though the default accepts everything. Derived filters
            // that call the base get the same check.
            Validator.ThrowIfNull(queryObject, "queryObject");

            // by default the object always meets the criteria, (pass through).
            return true;
        }
    }
}
