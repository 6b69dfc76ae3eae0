/*
 * Storage contract for results keyed by string ID: list all, fetch one, remove with a success
 * flag, and save.
 */
using ChartApplication.Models;
using System.Collections.Generic;

namespace ChartApplication.Repositories
{
    public interface IResultRepository
    {
        IList<ResultModel> GetResults();
        ResultModel GetResult(string id);
        bool RemoveResult(string id);
        ResultModel SaveResult(ResultModel result);
    }
}
