// Stand-in for ThinkGeo MapSuite: ThinkGeo.MapSuite.Layers.FeatureSource and its columns, query tools, edit tools
// and transaction buffer. Sources keep their features in their own (internal) system; a Projection set on the
// source makes queries return, and edits take, the external system.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ThinkGeo.MapSuite.Shapes;

namespace ThinkGeo.MapSuite.Layers
{
    public partial class FeatureSourceColumn
    {
        public FeatureSourceColumn() { }
        public FeatureSourceColumn(string columnName) { ColumnName = columnName; }
        public FeatureSourceColumn(string columnName, string typeName, int maxLength) { ColumnName = columnName; TypeName = typeName; MaxLength = maxLength; }

        public string ColumnName { get; set; }
        public string TypeName { get; set; }
        public int MaxLength { get; set; }
    }

    /// <summary>Pending edits of a transaction.</summary>
    public partial class TransactionBuffer
    {
        public TransactionBuffer()
        {
            AddBuffer = new Dictionary<string, Feature>();
            DeleteBuffer = new Collection<string>();
            EditBuffer = new Dictionary<string, Feature>();
        }

        public Dictionary<string, Feature> AddBuffer { get; private set; }
        public Collection<string> DeleteBuffer { get; private set; }
        public Dictionary<string, Feature> EditBuffer { get; private set; }
    }

    public partial class TransactionResult
    {
        public int TotalSuccessCount { get; set; }
        public int TotalFailureCount { get; set; }
    }

    public abstract partial class FeatureSource
    {
        protected FeatureSource() { FeatureIdsToExclude = new Collection<string>(); }

        public Projection Projection { get; set; }
        public bool IsOpen { get; protected set; }
        public bool IsInTransaction { get; private set; }
        public Collection<string> FeatureIdsToExclude { get; private set; }
        public TransactionBuffer TransactionBuffer { get; private set; }

        public void Open()
        {
            OpenCore();
            if (Projection != null && !Projection.IsOpen) Projection.Open();
            IsOpen = true;
        }

        public void Close() { CloseCore(); IsOpen = false; }

        protected virtual void OpenCore() { }
        protected virtual void CloseCore() { }

        /// <summary>All stored features, in the source's own system.</summary>
        protected abstract Collection<Feature> GetAllFeaturesCore();

        protected virtual Collection<FeatureSourceColumn> GetColumnsCore() { return new Collection<FeatureSourceColumn>(); }

        /// <summary>Stores the buffered edits; returns how many succeeded.</summary>
        protected abstract TransactionResult CommitTransactionCore(TransactionBuffer transactions);

        public Collection<FeatureSourceColumn> GetColumns() { return GetColumnsCore(); }

        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnNamesType)
        {
            var result = new Collection<Feature>();
            // This stub reads features whether or not Open was called, unlike MapSuite, which
            // throws an InvalidOperationException when a closed FeatureSource is queried.
            foreach (var f in GetAllFeaturesCore())
            {
                if (FeatureIdsToExclude.Contains(f.Id)) continue;
                result.Add(ToExternal(f, returningColumnNamesType));
            }
            return result;
        }

        public Collection<Feature> GetAllFeatures(IEnumerable<string> returningColumnNames)
        {
            var names = returningColumnNames.ToList();
            var result = new Collection<Feature>();
            foreach (var f in GetAllFeatures(ReturningColumnsType.AllColumns))
            {
                f.ColumnValues = f.ColumnValues.Where(kv => names.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value);
                result.Add(f);
            }
            return result;
        }

        public Feature GetFeatureById(string id, ReturningColumnsType returningColumnNamesType)
        {
            return GetAllFeatures(returningColumnNamesType).FirstOrDefault(f => f.Id == id);
        }

        private Feature ToExternal(Feature f, ReturningColumnsType columns)
        {
            var copy = Projection == null ? new Feature(f.GetShape(), f.ColumnValues) { Id = f.Id, Tag = f.Tag } : Projection.ConvertToExternalProjection(f);
            if (columns == ReturningColumnsType.NoColumns) copy.ColumnValues = new Dictionary<string, string>();
            return copy;
        }

        private Feature ToInternal(Feature f)
        {
            return Projection == null ? f : Projection.ConvertToInternalProjection(f);
        }

        public void BeginTransaction()
        {
            TransactionBuffer = new TransactionBuffer();
            IsInTransaction = true;
        }

        public string AddFeature(Feature feature)
        {
            CheckTransaction();
            TransactionBuffer.AddBuffer[feature.Id] = ToInternal(feature);
            return feature.Id;
        }

        public void DeleteFeature(string id)
        {
            CheckTransaction();
            if (!TransactionBuffer.AddBuffer.Remove(id)) TransactionBuffer.DeleteBuffer.Add(id);
        }

        public void UpdateFeature(Feature feature)
        {
            CheckTransaction();
            if (TransactionBuffer.AddBuffer.ContainsKey(feature.Id)) TransactionBuffer.AddBuffer[feature.Id] = ToInternal(feature);
            else TransactionBuffer.EditBuffer[feature.Id] = ToInternal(feature);
        }

        public TransactionResult CommitTransaction()
        {
            CheckTransaction();
            var result = CommitTransactionCore(TransactionBuffer);
            IsInTransaction = false;
            TransactionBuffer = null;
            return result;
        }

        public void RollbackTransaction() { IsInTransaction = false; TransactionBuffer = null; }

        private void CheckTransaction()
        {
            if (!IsInTransaction) throw new InvalidOperationException("The transaction has not been started.");
        }
    }

    public partial class QueryTools
    {
        private readonly FeatureSource _source;

        public QueryTools(FeatureSource featureSource) { _source = featureSource; }

        public Collection<Feature> GetAllFeatures(ReturningColumnsType returningColumnNamesType) { return _source.GetAllFeatures(returningColumnNamesType); }

        public Feature GetFeatureById(string id, ReturningColumnsType returningColumnNamesType) { return _source.GetFeatureById(id, returningColumnNamesType); }
    }

    public partial class EditTools
    {
        private readonly FeatureSource _source;

        public EditTools(FeatureSource featureSource) { _source = featureSource; }

        public bool IsInTransaction { get { return _source.IsInTransaction; } }

        public void BeginTransaction() { _source.BeginTransaction(); }
        public TransactionResult CommitTransaction() { return _source.CommitTransaction(); }
        public void RollbackTransaction() { _source.RollbackTransaction(); }

        public string Add(Feature feature) { return _source.AddFeature(feature); }
        public string Add(BaseShape shape) { return _source.AddFeature(new Feature(shape)); }
        public string Add(BaseShape shape, Dictionary<string, string> columnValues) { return _source.AddFeature(new Feature(shape, columnValues)); }
        public void Delete(string id) { _source.DeleteFeature(id); }
        public void Update(Feature feature) { _source.UpdateFeature(feature); }
    }
}
