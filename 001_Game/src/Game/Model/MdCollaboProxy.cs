/*
 * Tells from the home masters whether any shop, or one given shop, is of the MdCollabo kind;
 * unloaded masters give false.
 */
using Game.VO;

namespace Game.Model
{
	public class MdCollaboProxy
	{
		public bool ExistMdCollabo ()
		{
			return RootProxy.GetInstance.GetMasterProxy ().GetShopMasters ().Exists (s => s.GetKind () == ShopMasterVO.Kind.MdCollabo);
		}

		public bool ExistMdCollabo (int shopCode)
		{
			ShopMasterVO shop = RootProxy.GetInstance.GetMasterProxy ().GetShopMaster (shopCode);
			return shop != null && shop.GetKind () == ShopMasterVO.Kind.MdCollabo;
		}
	}
}
