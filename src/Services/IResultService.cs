/*
 * Contract the controllers use for results; it mirrors the repository contract one for one.
 */
using ChartApplication.Models;
using System.Collections.Generic;

namespace ChartApplication.Services
{
    public interface IResultService
    {
        IList<ResultModel> GetResults();
        ResultModel GetResult(string id);
        bool RemoveResult(string id);
        ResultModel SaveResult(ResultModel result);
    }
}
