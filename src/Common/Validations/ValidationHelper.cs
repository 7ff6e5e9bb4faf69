/*
 * Keeps lists of validation rules per property, each rule being a getter for the current value
 * paired with a predicate and a message. Rules are added once by property name and evaluated later
 * on demand, so every check reads fresh values through the getters. CheckRules reports the first
 * failing message for one property, and ValidateAll reports whether every rule of every property
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.Common.Validations
{
    internal class ValidationHelper
    {
        private readonly Dictionary<string, RuleList> _rules;

        public ValidationHelper()
        {
            _rules = new Dictionary<string, RuleList>();
        }

        public void AddRule(string propName, IRule rule)
        {
            // A repeated property name appends to its existing list and keeps insertion order,
            // which decides which message CheckRules reports first.
            if (!_rules.TryGetValue(propName, out var lst))
            {
                lst = new RuleList();
                _rules.Add(propName, lst);
            }

            lst.Add(rule);
        }

        public void AddRule<T>(string propName, Func<T> getter, Func<T, bool> checker, string message)
        {
            AddRule(propName, new Rule<T>(getter, checker, message));
        }

        public void AddRule(string propName, Func<string> getter, Func<string, bool> checker, string message)
        {
            AddRule(propName, new Rule<string>(getter, checker, message));
        }

        public void AddRule(string propName, Func<object> getter, Func<object, bool> checker, string message)
        {
            AddRule(propName, new Rule<object>(getter, checker, message));
        }

        public void AddRule(string propName, Func<int> getter, Func<int, bool> checker, string message)
        {
            AddRule(propName, new Rule<int>(getter, checker, message));
        }

        public void AddNonEmptyRule(string propName, Func<string> getter, string message = null)
        {
            AddRule(propName, getter, v => !string.IsNullOrWhiteSpace(v), 
                message ?? Resources.MsgValueMustBeSpecified);
        }

        public void AddNonNullRule(string propName, Func<object> getter, string message = null)
        {
            AddRule(propName, getter, v => !(v is null),
                message ?? Resources.MsgValueMustBeSpecified);
        }

        public void AddMaxLenRule(string propName, Func<string> getter, int maxLen, string message = null)
        {
            // A null value passes this rule. With maxLen 5, "abcdef" fails, and the message is
            // formatted with 5.
            AddRule(propName, getter, v => v == null || v.Length <= maxLen,
                message ?? string.Format(Resources.MsgLengthMustNotExceed, maxLen));
        }

        /// <summary>
        /// Returns an empty string, not null, both when the name has no rules and when all of its
        /// rules pass; evaluation stops at the first failing rule.
        /// </summary>
        public string CheckRules(string propName)
        {
            if (!_rules.TryGetValue(propName, out var lst))
            {
                return string.Empty;
            }

            var failedRule = lst.FirstOrDefault(r => r.CheckRule() == false);
            if (failedRule != null)
            {
                return failedRule.Message;
            }

            return string.Empty;
        }

        public bool ValidateAll()
        {
            // Stops at the first failure across all properties, so the getters of later rules are
            // not called.
            return !_rules.Values.Any(rl => rl.Any(r => r.CheckRule() == false));
        }

        internal interface IRule
        {
            bool CheckRule();
            string Message { get; }
        }

        internal class Rule<T> : IRule
        {
            public Func<T> Getter { get; }
            public Func<T, bool> Check { get; }
            public string Message { get; }

            public Rule(Func<T> getter, Func<T, bool> check, string message)
            {
                Getter = getter;
                Check = check;
                Message = message;
            }

            /// <summary>
            /// The getter is called on every check, so the rule always tests the current value;
            /// exceptions from the getter or the predicate are not caught here.
            /// </summary>
            public bool CheckRule()
            {
                return Check(Getter());
            }
        }
        private class RuleList : List<IRule>
        {
        }
    }
}
