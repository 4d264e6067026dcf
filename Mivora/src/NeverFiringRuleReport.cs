/*
 * The authored rules the assembled project can never realise, in input order, with how many of
 * them are of each kind. NeverFiringRules.FindIn fills it field by field.
 */
using System.Collections.Generic;

namespace Mivora
{
    internal struct NeverFiringRuleReport
    {
        internal List<AuthoredRule> Rules;
        internal int AllowedCount;
        internal int DisallowedCount;
        internal int ExclusiveCount;
    }
}
