/*
 * Passes every call straight to a repository and returns its result unchanged, adding no logic of
 * its own.
 */
using ChartApplication.Models;
using ChartApplication.Repositories;
using System.Collections.Generic;

namespace ChartApplication.Services
{
    public class ResultService : IResultService
    {
        private readonly IResultRepository _resultRepository;

        /// <summary>
        /// The repository comes from TheService, which creates a new one on each access, so each
        /// service owns its own instance.
        /// </summary>
        public ResultService()
        {
            _resultRepository = new TheService().ResultRepository;
        }

        public ResultModel SaveResult(ResultModel result)
        {
            return _resultRepository.SaveResult(result);
        }

        public IList<ResultModel> GetResults()
        {
            return _resultRepository.GetResults();
        }

        public ResultModel GetResult(string id)
        {
            return _resultRepository.GetResult(id);
        }

        public bool RemoveResult(string id)
        {
            return _resultRepository.RemoveResult(id);
        }
    }
}
