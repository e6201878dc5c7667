/*
 * Exposes a Hyper-V guest's name and identifier as read-only strings.
 */
using System;

namespace WelmeVio.HyperV
{
    public interface IKnowHyperVGuest
    {
        String GuestName { get; }
        String GuestId { get; }
    }
}
