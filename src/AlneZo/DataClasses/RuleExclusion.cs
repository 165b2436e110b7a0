namespace AlneZo.DataClasses
{
    /// <summary>
    /// An exception to the rule it refers to: the events it matches are sent otherwise, or not at
    /// all where BlockCynetoMessage is set.
    /// </summary>
    public class RuleExclusion : Rule
    {
        public Rule ReferenceRule { get; private set; }
        public bool BlockCynetoMessage { get; set; }

        public RuleExclusion(string _name, Rule _referenceRule)
            : base(_name)
        {
            ReferenceRule = _referenceRule;
        }
    }
}
