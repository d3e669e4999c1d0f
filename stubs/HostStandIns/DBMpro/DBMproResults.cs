/*
 * Stand-in for the host's DBMpro result types, written for this project.
 *
 * 004 names Result from two files with different usings: ShuttleFileDbWriter.cs imports
 * Torderel.DBMpro.Interface and .Interface.Custom, DataSvcSession.cs imports .Interface,
 * .Interface.MultiStreams and .DataService.Interface. Result may not be in .Interface itself (005's
 * FrmConsultClientSelect.cs imports it together with 001's Helpers.Result). So the service-level
 * Result is in .Interface.Custom, and the session-level Result in .DataService.Interface derives
 * from it, which lets a service hand session results on as IEnumerable&lt;Custom.Result&gt;.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torderel.DBMpro.Interface.Custom
{
    public class Result
    {
        public Result(string topic, bool success, bool isError, Torderel.DBMpro.DataService.Interface.ArbitraryData data)
        {
            Topic = topic;
            Success = success;
            IsError = isError;
            Data = data;
        }

        public string Topic { get; private set; }

        public bool Success { get; private set; }

        public bool IsError { get; private set; }

        public Torderel.DBMpro.DataService.Interface.ArbitraryData Data { get; private set; }
    }
}

namespace Torderel.DBMpro.DataService.Interface
{
    public class Result : Torderel.DBMpro.Interface.Custom.Result
    {
        public Result(string topic, bool success, bool isError, ArbitraryData data)
            : base(topic, success, isError, data)
        {
        }
    }

    public class Results : IEnumerable<Result>
    {
        private readonly List<Result> _items;

        public Results(params Result[] results)
        {
            _items = new List<Result>(results ?? new Result[0]);
        }

        public IEnumerator<Result> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ArbitraryData
    {
    }
}
