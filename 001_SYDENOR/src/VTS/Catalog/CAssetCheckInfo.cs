/*
 * Holds the version, release key and size of one asset, which CAssetInfo.SetInfos copies onto the
 * asset with the same id; Create binds each property to its key in Data, defaulting to empty or
 * zero.
 */
using System;
using SimpleJSON;

namespace SYDENOR.VTS.Catalog
{
	public class CAssetCheckInfo : DataObject
	{
		public StringData ObjectId { get; private set; }

		public StringData Version { get; private set; }

		public StringData ReleaseKey { get; private set; }

		public FloatData AssetSize { get; private set; }

		protected override void Create(bool isNew)
		{
			this.ObjectId = this.Data.GetOrCreate("ObjectId", string.Empty);
			this.Version = this.Data.GetOrCreate("Version", string.Empty);
			this.ReleaseKey = this.Data.GetOrCreate("ReleaseKey", string.Empty);
			this.AssetSize = this.Data.GetOrCreate("AssetSize", 0f);
		}
	}
}
