namespace Zentevik.Obtedex.TherapyParsing.XmlEncorePro
{
    using System;

    using Zentevik.Obtedex.TherapyDataContainers.Exception;
    using Zentevik.Obtedex.TherapyParsing.Common;

    /// <summary>
    /// Provides quick and dirty encapsulation for data assignment for
    /// tag level data items.  Because of the complexity egnderd by these
    /// containers it is desireable to only load those items when requested.
    /// </summary>
    public abstract class PatientDataAssignBase : IAssign
    {
        /// <summary>
        /// used to populate the Exception error code as appropriate
        /// </summary>
        protected XMLImportException.ErrorCodes errorCode;

        /// <summary>
        /// Implements the basic assign interface.
        /// </summary>
        public virtual void Assign()
        {
        }
    }
}
