/*
 * Wraps an AutoMapper IMapper with map calls that take extra context objects or an explicit target
 * type, destination-type lookup, and a way to rebuild the configuration.
 */
using System;
using AutoMapper;

namespace WelmeVio.BA.WebAPI
{
  public interface IMapperHelper
  {
    IMapper Mapper { get; }

    T Map<T>(object source, params object[] contextObjects);
    T Map<T>(object source, Type toSpecificType, params object[] contextObjects);

    Type GetMappingDestinationType(Type sourceType);
    Type GetMappingDestinationType<T, C>(T sourceObject, Func<T, Type, Type, C, bool> predicate, C context);
    void UpdateConfiguration();
  }
}
