/*
 * Holds the element and attribute names, namespace URIs and schema resource name used for the
 * answer-set XML format, and loads the XSD schema for it. The schema is read from a resource
 * embedded in this assembly only on the first access to AnswerSchema, and every later access
 * returns the cached result. The loading code may run on more than one thread at once, and one
 * result is kept for all callers.
 */
using System;

namespace EvmeDex.Platform.Answers
{
    public static class Answer2017XmlDefs
    {
        public const string Version = "2.0";

        public const string TagsNameSpace = "xmlns";
        public const string NamespaceUri = "http://www.evmedex.com/schemas/answer_set/2017";

        public const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        public const string SchemaResourceName = "EvmeDex.Platform.Answers.AnswerSet_2017.xsd";

        public const string TagsAnswerSet = "answerSet";

        public const string TagsTextAnswer = "textAnswer";
        public const string TagsTextListAnswer = "textListAnswer";
        public const string TagsNumberAnswer = "numberAnswer";
        public const string TagsNumberListAnswer = "numberListAnswer";
        public const string TagsDateAnswer = "dateAnswer";
        public const string TagsDateListAnswer = "dateListAnswer";
        public const string TagsTrueFalseAnswer = "trueFalseAnswer";
        public const string TagsTrueFalseListAnswer = "trueFalseListAnswer";
        public const string TagsMultipleChoiceAnswer = "multipleChoiceAnswer";
        public const string TagsRecordAnswer = "recordAnswer";
        public const string TagsRecordListAnswer = "recordListAnswer";
        public const string TagsImageAnswer = "imageAnswer";

        /// <summary>
        /// Single-value and list-value tags reuse the same strings across types ("value" and
        /// "values"), so a value element's name alone does not tell its type; the enclosing answer
        /// tag does.
        /// </summary>
        public const string TagsTextValue = "value";
        public const string TagsTextListValue = "values";
        public const string TagsNumberValue = "value";
        public const string TagsNumberListValue = "values";
        public const string TagsDateValue = "value";
        public const string TagsDateListValue = "values";
        public const string TagsTrueFalseValue = "value";
        public const string TagsTrueFalseListValue = "values";
        public const string TagsMultipleChoiceValue = "value";
        public const string TagsRecordValue = "value";
        public const string TagsRecordListValue = "values";
        public const string TagsImageValue = "value";

        public const string TagsRepeatValue = "repeat";
        public const string TagsSelectionValue = "selection";

        public const string TagsTextEntry = "text";
        public const string TagsNumberEntry = "number";
        public const string TagsDateEntry = "date";
        public const string TagsTrueFalseEntry = "trueFalse";

        public const string TagsTitle = "title";
        public const string TagsVersion = "version";
        public const string TagsName = "name";
        public const string TagsSave = "save";
        public const string TagsUserExtendible = "userExtendible";
        public const string TagsUserModifiable = "userModifiable";

        public const string TagsTrue = "true";
        public const string TagsFalse = "false";
        public const string TagsNoChange = "nochange";
        public const string TagsNil = "nil";

        /// <summary>
        /// PublicationOnly lets concurrent first callers each run this factory; the first result to
        /// finish is stored and the others are discarded, so the factory must not depend on running
        /// exactly once.
        /// </summary>
        private static System.Lazy<System.Xml.Schema.XmlSchema> s_answerSchema = new System.Lazy<System.Xml.Schema.XmlSchema>(() =>
        {
            System.Xml.Schema.XmlSchema ans;
            using (System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(SchemaResourceName))
            {
                // Any validation event raised while reading the XSD, warnings included, throws and
                // aborts the load, with the resource name in the message and the schema exception
                // kept as the inner exception.
                ans = System.Xml.Schema.XmlSchema.Read(stream, (s, e) => throw new Exception($"Invalid xsd file {SchemaResourceName}", e.Exception));
            }

            return ans;
        }, System.Threading.LazyThreadSafetyMode.PublicationOnly);

        public static System.Xml.Schema.XmlSchema AnswerSchema
        {
            // Forces the lazy load on first use, so a broken or unreadable schema resource
            // surfaces here as an exception.
            get { return s_answerSchema.Value; }
        }
    }
}
