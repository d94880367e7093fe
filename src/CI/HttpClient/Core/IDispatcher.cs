/*
 * Declares the single way to hand a dispatcher an Action to queue.
 */
using System;
using UnityEngine;
namespace CI.HttpClient.Core
{
    public interface IDispatcher
    {
        #region Methods

        void Enqueue(Action action);

        #endregion
    }
}
