/*
 * Builds a chain of RuleGroupRunner objects from a parsed rule group, one runner per level, linked
 * through NextLevel, with each level's condition copied across. For each rule entry it builds a
 * type name from the configured root namespace, the rule type and the rule command. It creates
 * that type through the Ninject kernel and pairs it with the deserialized rule definition. A rule
 * layout that breaks the level rules, or a type that cannot be resolved, raises
 * InvalidDataException.
 */
using System;
using System.IO;
using WelmeVio.DependencyInjection;
using WelmeVio.Ransomware.Common.FileSystem;
using WelmeVio.Ransomware.Configuration;
using WelmeVio.Ransomware.Deserializers;
using WelmeVio.Ransomware.Enums;
using WelmeVio.Ransomware.Reflection;
using WelmeVio.Ransomware.RuleDefinitions.Common;
using Ninject;

namespace WelmeVio.Ransomware.Rules.Common
{
    public class RuleGroupRunnerFactory : IRuleGroupRunnerFactory
    {
        private readonly IRuleDeserializer ruleDeserializer;
        private readonly IConfigurationProvider configurationProvider;
        private readonly IAssemblyWrapper assemblyWrapper;

        public RuleGroupRunnerFactory(IRuleDeserializer ruleDeserializer, IConfigurationProvider configurationProvider, IAssemblyWrapper assemblyWrapper)
        {
            this.ruleDeserializer = ruleDeserializer;
            this.configurationProvider = configurationProvider;
            this.assemblyWrapper = assemblyWrapper;
        }

        public IRuleGroupRunner CreateRuleGroupRunner(IRuleGroup ruleGroup)
        {
            // The top level must be unconditional, because there is no earlier level whose result
            // flags could be tested.
            if (ruleGroup.Condition != Common.RuleResultFlags.None)
            {
                throw new InvalidDataException("A 'condition' XML attribute with a value other than 'None' is not permitted at the top level of a rule group.");
            }

            var topLevelRuleGroup = new RuleGroupRunner
            {
                GroupName = ruleGroup.GroupName
            };

            int ruleLevel = 1;
            IRuleGroup currentRuleGroup = ruleGroup;
            IRuleGroupRunner currentRuleGroupRunner = topLevelRuleGroup;

            while (true)
            {
                // Group names are allowed only on level 1. The runners for deeper levels are
                // created without a GroupName.
                if (ruleLevel > 1 && currentRuleGroup.GroupName != null)
                {
                    throw new InvalidDataException("The 'group' XML attribute is only permitted at the top level of a rule group.");
                }

                this.AddRuleRunnersToRuleGroupRunner(currentRuleGroup, currentRuleGroupRunner);

                currentRuleGroup = currentRuleGroup.NextLevel;
                if (currentRuleGroup == null)
                {
                    break;
                }

                // The child rule group's condition goes onto the child runner, where
                // RuleGroupRunner checks it before running that level.
                currentRuleGroupRunner.NextLevel = new RuleGroupRunner
                {
                    Condition = currentRuleGroup.Condition
                };

                currentRuleGroupRunner = currentRuleGroupRunner.NextLevel;
                ruleLevel++;
            }

            return topLevelRuleGroup;
        }

        private void AddRuleRunnersToRuleGroupRunner(IRuleGroup currentRuleGroup, IRuleGroupRunner currentRuleGroupRunner)
        {
            foreach (Rule rule in currentRuleGroup.Rules)
            {
                RuleType ruleType = rule.RuleType;
                RuleCommand ruleCommand = rule.RuleCommand;
                int minSuspiciousFiles = rule.MinSuspiciousFiles;

                // Both GetRule and GetRuleDefinition run for every rule entry, so a rule type
                // listed twice is resolved twice.
                currentRuleGroupRunner.AddRuleRunner(new RuleRunner(this.GetRule(ruleType, ruleCommand), this.GetRuleDefinition(ruleType), ruleCommand, minSuspiciousFiles));
            }
        }

        private IRule GetRule(RuleType ruleType, RuleCommand ruleCommand)
        {
            string typeName = this.GetTypeName(ruleType, ruleCommand);
            // The lookup uses only the assembly returned by the wrapper. A rule class outside that
            // assembly is reported as nonexistent.
            Type type = this.assemblyWrapper.GetExecutingAssembly().GetType(typeName);
            if (type == null)
            {
                throw new InvalidDataException($"Rule type name '{typeName}' does not exist");
            }

            // The kernel builds the instance together with its dependencies. A resolved type that
            // does not implement IRule is rejected here.
            if (!(NinjectKernel.Instance.Get(type) is IRule rule))
            {
                throw new InvalidDataException($"Rule class name '{type}' does not implement {nameof(IRule)}");
            }

            return rule;
        }

        /// <summary>
        /// Example: with root namespace R, type FileExtension and command None, the name is
        /// R.FileExtensionRule. A command named X gives R.FileExtensionXRule.
        /// </summary>
        private string GetTypeName(RuleType ruleType, RuleCommand ruleCommand)
        {
            var ruleCommandAsString = string.Empty;

            if (ruleCommand != RuleCommand.None)
            {
                ruleCommandAsString = ruleCommand.ToString();
            }

            return $"{this.configurationProvider.RuleRootNamespace}.{ruleType}{ruleCommandAsString}Rule";
        }

        private IRuleDefinition GetRuleDefinition(RuleType ruleType)
        {
            return this.ruleDeserializer.DeserializeRule(ruleType);
        }
    }
}
