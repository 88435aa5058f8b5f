/*
 * Holds a blog's title, description, site and blog base URLs and its list of BlogUser entries as
 * plain get/set properties over private fields, with no checks. Users stays null until a caller
 * assigns a list.
 */
using System.Collections.Generic;
using System.Web;
using Alpha.Log;
using BlockMe.Model;

namespace Alpha
{
    public class Wordpress
    {
        private string blogTitle;
        private string description;
        private string siteBaseUrl;
        private string blogBaseUrl;
        private List<BlogUser> users;

        public string BlogTitle { get => blogTitle; set => blogTitle = value; }
        public string Description { get => description; set => description = value; }
        public string SiteBaseUrl { get => siteBaseUrl; set => siteBaseUrl = value; }
        public string BlogBaseUrl { get => blogBaseUrl; set => blogBaseUrl = value; }
        public List<BlogUser> Users { get => users; set => users = value; }
    }
}
