/// <summary>
/// Event kinds numbered zero to fifteen, covering carts, purchases, credits, searching, viewing,
/// rating, sharing and progress.
/// </summary>
public enum BranchEventType
{
    ADD_TO_CART = 0,
    ADD_TO_WISHLIST = 1,
    VIEW_CART = 2,
    INITIATE_PURCHASE = 3,
    ADD_PAYMENT_INFO = 4,
    PURCHASE = 5,
    SPEND_CREDITS = 6,
    SEARCH = 7,
    VIEW_ITEM = 8,
    VIEW_ITEMS = 9,
    RATE = 10,
    SHARE = 11,
    COMPLETE_REGISTRATION = 12,
    COMPLETE_TUTORIAL = 13,
    ACHIEVE_LEVEL = 14,
    UNLOCK_ACHIEVEMENT = 15
}
