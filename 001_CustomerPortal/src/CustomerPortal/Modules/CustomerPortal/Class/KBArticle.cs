/*
 * Carries an article's id, title, category, created date and content, all as plain strings.
 */
namespace CustomerPortal.Modules.CustomerPortal.Class
{
    public class KBArticle
    {
        public string ArticleId { get; set; }
        public string ArticleTitle { get; set; }
        public string ArticleCategory { get; set; }
        public string ArticleCreatedDate { get; set; }
        public string ArticleContent { get; set; }
    }
}
