/*
 * Turns validator names into instances. Each name is resolved as a type in this factory's own
 * namespace. Types with a parameterless constructor are built directly, and the rest are requested
 * from Ninject. Names that fail to resolve or produce no IModelValidator are silently skipped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using WelmeVio.DependencyInjection;
using Ninject;

namespace WelmeVio.BA.WebAPI.Validation
{
    public class ModelValidatorFactory
    {
        public static ModelValidatorFactory Instance { get; } = new ModelValidatorFactory();

        private readonly string _fullNameSpace;

        private ModelValidatorFactory()
        {
            _fullNameSpace = GetType().Namespace;
        }

        public IList<IModelValidator> Create(IEnumerable<string> validatorNames)
        {
            List<IModelValidator> modelValidators = new List<IModelValidator>();

            foreach (string name in validatorNames)
            {
                // For example, "PhoneNumberValidator" becomes
                // WelmeVio.BA.WebAPI.Validation.PhoneNumberValidator. Without an assembly name,
                // Type.GetType looks only in the calling assembly and mscorlib. A null
                // validatorNames throws when enumerated, and duplicate names give separate
                // instances.
                Type t = Type.GetType($"{_fullNameSpace}.{name}");
                if (t != null)
                {
                    IModelValidator modelValidator;

                    // RecoverSelectionsValidator has an implicit parameterless constructor and
                    // takes this branch. PhoneNumberValidator does not, so it goes through
                    // Ninject.
                    if (t.GetConstructor(Type.EmptyTypes) != null)
                    {
                        modelValidator = Activator.CreateInstance(t) as IModelValidator;
                    }
                    else
                    {
                        modelValidator = NinjectKernel.Instance.TryGet(t) as IModelValidator;
                    }

                    if (modelValidator != null)
                    {
                        modelValidators.Add(modelValidator);
                    }
                }
            }

            return modelValidators;
        }
    }
}
