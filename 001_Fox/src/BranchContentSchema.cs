/// <summary>
/// Content schema kinds grouped by name prefix into commerce, game state, media, text and other,
/// numbered from zero.
/// </summary>
public enum BranchContentSchema
{
    COMMERCE_AUCTION = 0,
    COMMERCE_BUSINESS = 1,
    COMMERCE_OTHER = 2,
    COMMERCE_PRODUCT = 3,
    COMMERCE_RESTAURANT = 4,
    COMMERCE_SERVICE = 5,
    COMMERCE_TRAVEL_FLIGHT = 6,
    COMMERCE_TRAVEL_HOTEL = 7,
    COMMERCE_TRAVEL_OTHER = 8,
    GAME_STATE = 9,
    MEDIA_IMAGE = 10,
    MEDIA_MIXED = 11,
    MEDIA_MUSIC = 12,
    MEDIA_OTHER = 13,
    MEDIA_VIDEO = 14,
    OTHER = 15,
    TEXT_ARTICLE = 16,
    TEXT_BLOG = 17,
    TEXT_OTHER = 18,
    TEXT_RECIPE = 19,
    TEXT_REVIEW = 20,
    TEXT_SEARCH_RESULTS = 21,
    TEXT_STORY = 22,
    TEXT_TECHNICAL_DOC = 23,
    /// <summary>
    /// NONE holds the highest value, after every named schema.
    /// </summary>
    NONE = 24
}
