/*
 * Plain data holders for a blog: posts with their tags, categories and comments, plus blog-wide
 * settings and user accounts. Each property only reads or writes a private backing field, with no
 * validation or side effects. Lists and dictionaries start out null, and strings start out null,
 * until a caller assigns them. Comments point at their post by a numeric PostID rather than by
 * reference, while a Post carries its own Comments list.
 */
using System;
using System.Collections.Generic;

namespace BlockMe.Model
{
    public class Tag
    {
        string _Tag; int _ID;
        public string TagName { get { return _Tag; } set { _Tag = value; } }
        public int TagID { get { return _ID; } set { _ID = value; } }
    }
    public class Comment
    {
        string _content, _author, _email, _host;
        /// <summary>
        /// Stays DateTime.MinValue until set, because the field has no initializer.
        /// </summary>
        DateTime _date;
        /// <summary>
        /// Defaults to false, so a newly built Comment counts as unapproved until Approved is set.
        /// </summary>
        bool _approved;
        /// <summary>
        /// PostID is an int here, while Post.PostID is a uint, so matching the two needs a
        /// conversion.
        /// </summary>
        int _CommentID, _PostID;

        public string Content { get { return _content; } set { _content = value; } }
        public int CommentID { get { return _CommentID; } set { _CommentID = value; } }
        public string Author { get { return _author; } set { _author = value; } }
        public string Email { get { return _email; } set { _email = value; } }
        public string Host { get { return _host; } set { _host = value; } }
        public DateTime PostDate { get { return _date; } set { _date = value; } }
        public bool Approved { get { return _approved; } set { _approved = value; } }
        public int PostID { get { return _PostID; } set { _PostID = value; } }
    }
    public class Post
    {
        string _Title, _author, _content;
        DateTime _publish, _modify;
        /// <summary>
        /// A Post that never has Status set reads as Published, because that member has the value
        /// 0.
        /// </summary>
        PostStatus _status;
        uint _ID;
        int _authorID;
        /// <summary>
        /// These three lists are null until assigned, so code that iterates Tags, Categories or
        /// Comments must check for null first.
        /// </summary>
        List<Tag> _Tags;
        List<Category> _Cats;
        List<Comment> _comments;
        public string Title { get { return _Title; } set { _Title = value; } }
        public DateTime PublishDate { get { return _publish; } set { _publish = value; } }
        public DateTime ModifyDate { get { return _modify; } set { _modify = value; } }
        public PostStatus Status { get { return _status; } set { _status = value; } }
        public string Author { get { return _author; } set { _author = value; } }
        /// <summary>
        /// Being uint, PostID can't hold a negative number.
        /// </summary>
        public uint PostID { get { return _ID; } set { _ID = value; } }
        public int AuthorID { get { return _authorID; } set { _authorID = value; } }
        public string Content { get { return _content; } set { _content = value; } }
        public List<Tag> Tags { get { return _Tags; } set { _Tags = value; } }
        public List<Category> Categories { get { return _Cats; } set { _Cats = value; } }
        public List<Comment> Comments { get { return _comments; } set { _comments = value; } }
    }




    /// <summary>
    /// Stored in a byte, so each status fits in one byte. The default value 0 maps to Published,
    /// not Draft.
    /// </summary>
    public enum PostStatus : byte
    {
        Published = 0, Draft = 1, Trash = 2
    };

    public class Category
    {
        string _Cat, _Desc, _slug;
        /// <summary>
        /// _parentID links categories into a hierarchy by number and reads 0 until set.
        /// </summary>
        int _ID, _parentID;

        /// <summary>
        /// Post and Category can each hold lists of the other, so walking both links recursively
        /// can loop.
        /// </summary>
        List<Post> _posts;

        public string CategoryName { get { return _Cat; } set { _Cat = value; } }
        public int CategoryID { get { return _ID; } set { _ID = value; } }
        public int ParentID { get { return _parentID; } set { _parentID = value; } }
        public string Slug { get { return _slug; } set { _slug = value; } }
        public string Description { get { return _Desc; } set { _Desc = value; } }
        public List<Post> Posts { get { return _posts; } set { _posts = value; } }
    }

    public class Blog
    {
        string _title;
        /// <summary>
        /// Null until assigned. Reading a missing key through the indexer throws
        /// KeyNotFoundException, so use TryGetValue for optional settings.
        /// </summary>
        Dictionary<string, string> _settings;

        public string BlogTitle { get { return _title; } set { _title = value; } }
        public Dictionary<string, string> Settings { get { return _settings; } set { _settings = value; } }

    }

    public class BlogUser
    {
        /// <summary>
        /// Both fields are uint and read 0 until set.
        /// </summary>
        uint _id, _userToken;
        string _userName, _email, _passwd, _displayName;

        Dictionary<string, string> _settings;

        public uint UserId { get { return _id; } set { _id = value; } }
        public string UserName { get { return _userName; } set { _userName = value; } }
        public string Email { get { return _email; } set { _email = value; } }
        public string Passwd { get { return _passwd; } set { _passwd = value; } }
        public string DisplayName { get { return _displayName; } set { _displayName = value; } }

        public Dictionary<string, string> Settings { get { return _settings; } set { _settings = value; } }


        public uint UserToken { get { return _userToken; } set { _userToken = value; } }
    }
}
