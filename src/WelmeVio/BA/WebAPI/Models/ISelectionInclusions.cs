/*
 * Lets mapping code read and replace inclusion strings without knowing the concrete model; the VSS
 * resolver depends on it.
 */
using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
  public interface ISelectionInclusions
  {
    IEnumerable<string> Inclusions { get; set; }
  }
}
