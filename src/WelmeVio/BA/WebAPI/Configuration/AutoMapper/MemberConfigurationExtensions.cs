using System;
using AutoMapper;

namespace WelmeVio.BA.WebAPI.Configuration.AutoMapper
{
    /// <summary>
    /// The profiles' ResolveUsing and UseValue member options, handed to AutoMapper's MapFrom.
    /// </summary>
    public static class MemberConfigurationExtensions
    {
        public static void ResolveUsing<TSource, TDestination, TMember, TResult>(this IMemberConfigurationExpression<TSource, TDestination, TMember> member, Func<TSource, TResult> resolver)
        {
            member.MapFrom((src, dest) => resolver(src));
        }

        public static void ResolveUsing<TSource, TDestination, TMember, TResult>(this IMemberConfigurationExpression<TSource, TDestination, TMember> member, Func<TSource, TDestination, TResult> resolver)
        {
            member.MapFrom(resolver);
        }

        public static void ResolveUsing<TSource, TDestination, TMember, TResult>(this IMemberConfigurationExpression<TSource, TDestination, TMember> member, Func<TSource, TDestination, TMember, ResolutionContext, TResult> resolver)
        {
            member.MapFrom(resolver);
        }

        public static void UseValue<TSource, TDestination, TMember, TValue>(this IMemberConfigurationExpression<TSource, TDestination, TMember> member, TValue value)
        {
            member.MapFrom((src, dest) => value);
        }
    }
}
