/*
 * Holds a serialized list of purchasable product descriptions and exposes the active ones. The
 * active subset is filtered on first access and cached after that. Each ProductInfo carries a
 * store id, a Unity purchasing product type, two icons and display text.
 */
using System.Collections.Generic;
using System.Linq;
using Fox.Helpers;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Fox.Configuration
{
	public class ProductLibrary : ContentLibrary
	{
		[SerializeField] private List<ProductInfo> _products;

		/// <summary>
		/// Serialized default that can be changed per asset in the inspector.
		/// </summary>
		[SerializeField] private int _defaultLocale = 22;
		
		public int DefaultLocale => _defaultLocale;

		public List<ProductInfo> Products
		{
			get => _products;
			set => _products = value;
		}

		private bool _hasInitializedProducts;
		private List<ProductInfo> _activeProducts;
		
		public List<ProductInfo> ActiveProducts
		{
			get
			{
				// The filter runs once; assigning Products later or toggling an item's active flag
				// does not refresh the cached list.
				if(!_hasInitializedProducts)
				{
					_activeProducts = Products.Where(p => p.IsActive).ToList();
					_hasInitializedProducts = true;
				}
				
				return _activeProducts;
			}
		}
	}

	[System.Serializable]
	public class ProductInfo : IProductInfo
	{
		/// <summary>
		/// New entries start active.
		/// </summary>
		[SerializeField] private bool _isActive = true;
		[SerializeField] private string _name;
		[SerializeField] private string _id;
		[SerializeField] private ProductType _type;
		[SerializeField] private Sprite _smallIcon;
		[SerializeField] private Sprite _largeIcon;
		[SerializeField] private string _description;

		public bool IsActive { get { return _isActive; } }

		public Sprite SmallIcon
		{
			get => _smallIcon;
			set => _smallIcon = value;
		}

		public Sprite LargeIcon
		{
			get => _largeIcon;
			set => _largeIcon = value;
		}

		public string Id
		{
			get => _id;
			set => _id = value;
		}
		public ProductType Type
		{
			get => _type;
			set => _type = value;
		}

		public string Name
		{
			get => _name;
			set => _name = value;
		}

		public string Description
		{
			get => _description;
			set => _description = value;
		}

		/// <summary>
		/// The text form is the Id alone, e.g. a product with Id "coins_100" prints as coins_100.
		/// </summary>
		public override string ToString() => Id;
	}
}
