/*
 * Contract for sending MOP requests through caller-supplied delegates. One delegate sends the
 * request; an optional extractor takes the response as T and picks out the value returned. Two
 * overloads add a requiresMopEnabled flag.
 */
using System;
using WelmeVio.BA.Licensing.MOP.API;

namespace WelmeVio.BA.WebAPI.Services
{
  public interface IMopService
  {
    object SendMopRequest<T>(Func<MopResponse> sendRequestDelegate, Func<T, object> extractPropertyDelegate)
      where T : MopResponse;

    object SendMopRequest<T>(
      Func<MopResponse> sendRequestDelegate,
      Func<T, object> extractPropertyDelegate,
      bool requiresMopEnabled)
      where T : MopResponse;

    void SendMopRequest(Func<MopResponse> sendRequestDelegate, bool requiresMopEnabled);
  }
}
