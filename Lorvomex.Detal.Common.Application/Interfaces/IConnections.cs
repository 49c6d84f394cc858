/*
 * Contracts describing connection status: each IConnectionInfo reports whether a link is
 * configured and connected, plus two text descriptions, and IConnectionsInfo groups four of them
 * for the web API, printer, POS and scale under one state-change event.
 */
using System;
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface IConnectionInfo
    {
        public bool Configured { get; }
        public bool Connected { get; }
        public String DetailsInfo { get; }
        public String Info { get; }
    }

    public interface IConnectionsInfo
    {
        public IConnectionInfo WebAPI { get; }
        public IConnectionInfo Printer { get; }
        public IConnectionInfo POS { get; }
        public IConnectionInfo Scale { get; }

        /// <summary>
        /// Nullable event of the StateChanged delegate from Models; a raiser must check for no
        /// subscribers before invoking it.
        /// </summary>
        public event StateChanged? OnStateChanged;
    }
}
