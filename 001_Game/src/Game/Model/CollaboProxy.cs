using Game.VO;

namespace Game.Model
{
	public class CollaboProxy
	{
		/// <summary>
		/// The code of the collaboration shop, 0 when there is none.
		/// </summary>
		public int CollaboShopCode {
			get {
				ShopMasterVO shop = RootProxy.GetInstance.GetMasterProxy ().GetShopMasters ().Find (s => s.GetKind () == ShopMasterVO.Kind.Collabo);
				return (shop == null) ? 0 : shop.GetCode ();
			}
		}
	}
}
