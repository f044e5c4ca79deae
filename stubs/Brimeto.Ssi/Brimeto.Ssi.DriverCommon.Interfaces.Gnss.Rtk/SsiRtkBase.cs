// Stands in for Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk (Brimeto sensor SDK): base class of the RTK feature.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ssi.Interfaces.Gnss.Rtk;

namespace Brimeto.Ssi.DriverCommon.Interfaces.Gnss.Rtk
{
    /// <summary>RTK feature: survey start and cancel; reference stations reach the caller through ReferenceStationUpdate.</summary>
    public abstract partial class SsiRtkBase : ISsiInterface
    {
        public InterfaceType InterfaceType { get { return InterfaceType.Rtk; } }

        public event EventHandler<ReferenceStationUpdateEventArgs> ReferenceStationUpdate;

        public SurveyState SurveyState { get; protected set; }

        public abstract SurveySettings SurveySettings { get; }

        public abstract IEnumerable<LinkParameterType> ListSupportedLinkParameterTypes();

        public abstract IEnumerable<CorrectionDataSourceType> ListSupportedCorrectionDataSourceTypes(LinkParameterType linkParameterType);

        public abstract IEnumerable<RtkFeatureType> ListSupportedRtkFeatureTypes(CorrectionDataSourceType correctionDataSourceType);

        public abstract ILinkParameter CreateLinkParameter(LinkParameterType linkParameterType);

        public abstract IRtkFeature CreateRtkFeature(RtkFeatureType rtkFeatureType);

        public abstract ICorrectionDataSource CreateCorrectionDataSource(CorrectionDataSourceType correctionDataSourceType);

        public abstract void StartSurvey(SurveySettings settings);

        public abstract void CancelStartSurvey();

        public abstract void DisconnectCorrectionSource(LinkParameterType linkParameterType);

        public bool IsSupported(LinkParameterType linkParameterType)
        {
            return ListSupportedLinkParameterTypes().Contains(linkParameterType);
        }

        protected void OnReferenceStationUpdate(object sender, ReferenceStationUpdateEventArgs e)
        {
            ReferenceStationUpdate?.Invoke(sender, e);
        }
    }
}
