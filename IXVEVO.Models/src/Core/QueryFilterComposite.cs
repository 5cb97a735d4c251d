using System.Collections.Generic;
using IXVEVO.Models.Core.Interfaces;

namespace IXVEVO.Models.Core
{
    /// <summary>
    /// Implments ICompositeQueryFilter for a TObject.  This composite query combines a list of Query obejects each of which implement
    /// QueryObject.  This class then automatically applies all of the child query filters in the MeetsCriteria.  By doing this the object
    /// can be filtered on multiple levels using multiple types of querys.
    /// </summary>
    /// <typeparam name="TObject">Any class that support IValue.</typeparam>
    public class QueryFilterComposite<TObject> : ICompositeQueryFilter<TObject>
        where TObject : class
    {
        /// <summary>
        /// Filters are combined with AND in the order they were added. An empty composite matches
        /// nothing, while QueryFilterBase matches everything.
        /// </summary>
        private readonly List<IQueryFilter<TObject>> _queryList = new List<IQueryFilter<TObject>>();

        // ===========================================================
        // public methods
        // ===========================================================

        /// <summary>
        /// Meets criteria is a query that we would like to filter our objects 
        /// with.
        /// </summary>
        /// <param name="queryObject">Object for which to query</param>
        /// <returns>true if the object meets the criteria, false otherwise</returns>
        public bool MeetsCriteria(TObject queryObject)
        {
            // default to true until conditions are not met.
            var meetsCriteria = true;

            // if list is empty, object can't meet any criteria.
            if (_queryList.Count == 0)
            {
                // Nothing to match
                meetsCriteria = false;
            }
            else
            {
                // check all query objects in the list
                foreach (IQueryFilter<TObject> query in _queryList)
                {
                    // check the object vs. the current query
                    meetsCriteria = query.MeetsCriteria(queryObject);

                    // If the query failed, stop the iterator
                    if (meetsCriteria == false)
                    {
                        // Filters after the first failing one are never evaluated.
                        break;
                    }
                }
            }

            // return our evaluation.
            return meetsCriteria;
        }

        /// <summary>
        /// Add a QueryFilter to our list of queries
        /// </summary>
        /// <param name="queryFilter">The QueryFilter to be applied</param>
        public void Add(IQueryFilter<TObject> queryFilter)
        {
            Validator.ThrowIfNull(queryFilter, "queryFilter");

            // Duplicates are allowed, so a filter added twice runs twice.
            _queryList.Add(queryFilter);
        }
    }
}
