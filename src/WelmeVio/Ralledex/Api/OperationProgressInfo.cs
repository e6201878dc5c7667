/*
 * Progress of a running file-system operation: its code and text description, the current and
 * total stages, and a progress amount.
 */
using System;

namespace WelmeVio.Ralledex.Api
{

    public struct OperationProgressInfo
    {
        public uint OperationId { get; internal set; }
        public string OperationDescription
        {
            get
            {
                // The text comes from RalledexOperations, so a code outside the known list gives
                // "Unknown operation (n).", and a value above Int32.MaxValue makes Convert.ToInt32
                // throw.
                return RalledexOperations.GetDescription(Convert.ToInt32(this.OperationId));
            }
        }
        public uint OperationStage { get; internal set; }
        public uint TotalOperationStages { get; internal set; }
        public bool OperationProgressIsPercentage { get; internal set; }
        public ulong OperationProgress { get; internal set; }
    }




}
