/*
 * Defines interfaces for sending a support request and reporting its state, and for DTOs that
 * carry one or several asynchronous operation IDs.
 */
using System;
using System.Collections.Generic;
using WelmeVio.Functional;
using WelmeVio.Activities;
using WelmeVio.WebServices.Api;

namespace WelmeVio.BA.WebServices
{
    public interface IContactSupportSender
    {
        bool ContactSupport(Api.ContactSupport dto, MVar<bool> proceed);
        ProgressState ProgressState { get; }
        Api.ContactSupportStatus Status { get; }
        DateTime? LastSupportRequestDateTime { get; }
        string LastSupportRequestID { get; }
    }

    public interface IHasAsyncID
    {
        string ID { get; set; }
    }

    public interface IHasAsyncIDList
    {
        List<string> AsyncIDs { get; set; }
    }
}
