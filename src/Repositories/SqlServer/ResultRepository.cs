/*
 * LINQ to SQL implementation of result storage. Each method opens its own ChartDataContext and
 * disposes it before returning. Reads are projected into ResultModel objects so no tracked
 * entities leave the context.
 */
using System.Collections.Generic;
using System.Linq;
using ChartApplication.Models;

namespace ChartApplication.Repositories.SqlServer
{
    public class ResultRepository : IResultRepository
    {
        public ResultModel SaveResult(ResultModel result)
        {
            using (var dataContext = new ChartDataContext())
            {
                // Upsert: the trimmed ID finds an existing row, or else a new row with that ID is
                // queued for insert. Either way the GPA is set and written in one SubmitChanges.
                var theResult = dataContext.Results.FirstOrDefault(p => p.ID == result.ID.Trim());
                if (theResult == null)
                {
                    theResult = new Result { ID = result.ID.Trim() };
                    dataContext.Results.InsertOnSubmit(theResult);
                }

                theResult.GPA = result.GPA;
                dataContext.SubmitChanges();

                // Returns the model passed in unchanged, so its ID still has any surrounding
                // spaces that were trimmed for storage.
                return result;
            }
        }

        /// <summary>
        /// Sorted by ID as text, so "10" comes before "9".
        /// </summary>
        public IList<ResultModel> GetResults()
        {
            using (var dataContext = new ChartDataContext())
                return ProjectResults(dataContext.Results.OrderBy(r => r.ID)).ToList();
        }

        public ResultModel GetResult(string id)
        {
            using (var dataContext = new ChartDataContext())
                return ProjectResults(dataContext.Results.Where(r => r.ID == id.Trim())).FirstOrDefault();
        }

        public bool RemoveResult(string id)
        {
            using (var dataContext = new ChartDataContext())
            {
                // Matches the id exactly as given, without trimming; returns false when no row
                // matches.
                var result = dataContext.Results.FirstOrDefault(p => p.ID == id);

                if (result != null)
                {
                    dataContext.Results.DeleteOnSubmit(result);
                    dataContext.SubmitChanges();
                    return true;
                }
                return false;
            }
        }

        private IQueryable<ResultModel> ProjectResults(IQueryable<Result> results)
        {
            return results.Select(p => new ResultModel
                                           {
                                               ID = p.ID,
                                               GPA = p.GPA

                                           });
        }
    }
}
