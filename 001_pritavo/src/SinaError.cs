/*
 * Converts Weibo SDK result codes and numeric Sina Weibo API error codes into Chinese text for
 * display. ErrorCode maps the SDK's enum to a short label. ErrorMessage maps an API error code,
 * passed as a string, to a fuller message. Both are stateless static lookups built from switch
 * statements, so they share no state and can be called in any order from any thread. When nothing
 * matches, ErrorCode returns an empty string and ErrorMessage returns the code it was given.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;

using System.Windows.Controls.Primitives;
using System.Runtime.Serialization.Json;
using WeiboSdk;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Resources;
using System.Device.Location;

namespace pritavo
{
    /// <summary>
    /// Holds no fields or instances and is used only through its two static lookup methods. Adding
    /// a new code means adding a case to the matching switch; nothing else needs to change.
    /// </summary>
    public class SinaError
    {
        /// <summary>
        /// Labels an SdkErrCode value, including OK, so that callers can show the same field for
        /// both success and failure. For example, ErrorCode(SdkErrCode.TIMEOUT) returns "超时". Any
        /// enum value without a case here yields "", not an exception.
        /// </summary>
        public static String ErrorCode(SdkErrCode errCode)
        {
            // Starts empty so that an unmatched enum value falls through the default branch and
            // the method returns "" instead of null. Callers can then concatenate or bind the
            // result without a null check.
            String errcode = "";
            // Switches on the enum value itself, so each label is tied to one SdkErrCode member.
            // Reordering the cases does not change any result, because every case breaks.
            switch (errCode)
            {
                // Reports bad arguments on the SDK side, before or apart from any server error
                // code. These requests go to ErrorMessage instead.
                case SdkErrCode.PARAM_ERR:
                    errcode = "参数错误";
                    break;
                // OK gets a label too, which lets callers show ErrorCode output unconditionally
                // after a request.
                case SdkErrCode.OK:
                    errcode = "成功";
                    break;
                // NET_ERR and SRV_ERR, below, stay separate. The first covers transport failure
                // and the second a fault reported by the server side, so the user sees which side
                // failed.
                case SdkErrCode.NET_ERR:
                    errcode = "网络异常";
                    break;
                case SdkErrCode.SRV_ERR:
                    errcode = "服务器异常";
                    break;
                case SdkErrCode.TIMEOUT:
                    errcode = "超时";
                    break;
                // CANCEL reports a user-initiated abort as a result of its own. Callers that test
                // for an empty string to detect "nothing to show" will still get this text.
                case SdkErrCode.CANCEL:
                    errcode = "用户取消";
                    break;
                // Leaves errcode as "", so an unlisted enum value produces an empty label rather
                // than a fallback description.
                default:
                    break;
            }

            // Never returns null, because errcode is initialised to "" and every case assigns a
            // literal.
            return errcode;
        }



        // http://open.weibo.com/wiki/Error_code
        public static String ErrorMessage(String specificCode)
        {
            // Holds the message; every switch branch, including default, assigns it before the
            // return. The switch on a string compares with ordinal, case-sensitive equality, so
            // "10001" matches but " 10001" or a padded value falls to default. A null specificCode
            // matches no case, and the default branch then calls ToString on it, which throws
            // NullReferenceException. Callers must therefore pass a non-null code.
            String errmes = "";
            switch (specificCode)
            {
                // The 100xx block carries general system and request messages, such as system
                // error, rate limits and unsupported HTTP methods. These are not tied to one
                // feature. Most strings in this table end with a trailing space, so a caller that
                // compares or concatenates them gets that space as well.
                case "10001":
                    errmes = "系统错误 ";
                    break;
                case "10002":
                    errmes = "服务端资源不可用 ";
                    break;
                case "10003":
                    errmes = "远程服务出错 ";
                    break;
                case "10005":
                    errmes = "该资源需要appkey拥有更高级的授权 ";
                    break;
                case "10006":
                    errmes = "缺少 source参数(appkey) ";
                    break;
                case "10007":
                    errmes = "不支持的 MediaType (%s) ";
                    break;
                case "10008":
                    errmes = "错误:参数错误，请参考API文档 ";
                    break;
                case "10009":
                    errmes = "任务过多，系统繁忙 ";
                    break;
                case "10010":
                    errmes = "任务超时 ";
                    break;
                case "10011":
                    errmes = "RPC错误 ";
                    break;
                case "10012":
                    errmes = "非法请求 ";
                    break;
                case "10013":
                    errmes = "不合法的微博用户 ";
                    break;
                case "10014":
                    errmes = "第三方应用访问api接口权限受限制 ";
                    break;
                case "10016":
                    errmes = "错误:缺失必选参数:%s，请参考API文档 ";
                    break;
                case "10017":
                    errmes = "错误:参数值非法,希望得到 (%s),实际得到 (%s)，请参考API文档 ";
                    break;
                case "10018":
                    errmes = "请求长度超过限制 ";
                    break;
                case "10020":
                    errmes = "接口不存在 ";
                    break;
                case "10021":
                    errmes = "请求的HTTP METHOD不支持 ";
                    break;
                case "10022":
                    errmes = "IP请求超过上限 ";
                    break;
                case "10023":
                    errmes = "用户请求超过上限 ";
                    break;
                case "10024":
                    errmes = "用户请求接口%s超过上限 ";
                    break;
                case "10025":
                    errmes = "内部接口参数错误 ";
                    break;
                // From here on, the 20xxx codes carry feature-level messages about posts,
                // comments, tags, blocks, follows, lists and favourites. Codes are grouped by
                // their leading digits, and gaps in the numbering, such as 20004, simply fall to
                // default.
                case "20001":
                    errmes = "IDS参数为空 ";
                    break;
                case "20002":
                    errmes = "uid参数为空 ";
                    break;
                case "20003":
                    errmes = "用户不存在 ";
                    break;
                case "20005":
                    errmes = "不支持的图片类型,仅仅支持JPG,GIF,PNG ";
                    break;
                case "20006":
                    errmes = "图片太大 ";
                    break;
                case "20007":
                    errmes = "请确保使用multpart上传了图片 ";
                    break;
                case "20008":
                    errmes = "内容为空 ";
                    break;
                case "20009":
                    errmes = "id列表太长了 ";
                    break;
                // 20012 and 20013 (next case) differ only in the character limit quoted in the
                // message: 140 and 300 respectively. The number is fixed text in the string and is
                // not computed from the input.
                case "20012":
                    errmes = "输入文字太长，请确认不超过140个字符 ";
                    break;
                case "20013":
                    errmes = "输入文字太长，请确认不超过300个字符 ";
                    break;
                case "20014":
                    errmes = "传入参数有误，请再调用一次 ";
                    break;
                case "20016":
                    errmes = "发微博太多啦，休息一会儿吧 ";
                    break;
                case "20017":
                    errmes = "你刚刚已经发送过相似内容了哦，先休息一会吧 ";
                    break;
                case "20019":
                    errmes = "不要太贪心哦，发一次就够啦 ";
                    break;
                case "20023":
                    errmes = "很抱歉，此功能暂时无法使用，如需帮助请联系@微博客服 或者致电客服电话400 690 0000 ";
                    break;
                case "20031":
                    errmes = "需要弹出验证码 ";
                    break;
                case "20032":
                    // Not every code in the table is a failure. 20032 returns a message saying the
                    // post was published and data sync may lag by a minute or two. Unlike most
                    // entries, it has no trailing space.
                    errmes = "微博发布成功。目前服务器数据同步可能会有延迟，请耐心等待1-2分钟。谢谢";
                    break;
                case "20033":
                    errmes = "登陆状态异常 ";
                    break;
                case "20101":
                    errmes = "不存在的微博 ";
                    break;
                case "20102":
                    errmes = "不是你发布的微博 ";
                    break;
                case "20103":
                    errmes = "不能转发自己的微博 ";
                    break;
                case "20109":
                    errmes = "微博 id为空 ";
                    break;
                case "20111":
                    errmes = "不能发布相同的微博 ";
                    break;
                case "20112":
                    errmes = "由于作者隐私设置，你没有权限查看此微博 ";
                    break;
                case "20114":
                    errmes = "标签名太长 ";
                    break;
                case "20115":
                    errmes = "标签不存在 ";
                    break;
                case "20116":
                    errmes = "标签已存在 ";
                    break;
                case "20117":
                    errmes = "最多200个标签 ";
                    break;
                case "20118":
                    errmes = "最多5个标签 ";
                    break;
                case "20119":
                    errmes = "标签搜索失败 ";
                    break;
                case "20120":
                    errmes = "由于作者设置了可见性，你没有权限转发此微博 ";
                    break;
                case "20121":
                    errmes = "visible参数非法 ";
                    break;
                case "20122":
                    errmes = "应用不存在 ";
                    break;
                case "20123":
                    errmes = "最多屏蔽200个应用 ";
                    break;
                case "20124":
                    errmes = "最多屏蔽500条微博 ";
                    break;
                case "20125":
                    errmes = "没有屏蔽过此应用 ";
                    break;
                case "20126":
                    errmes = "不能屏蔽新浪应用 ";
                    break;
                case "20127":
                    errmes = "已添加了此屏蔽 ";
                    break;
                case "20128":
                    errmes = "删除屏蔽失败 ";
                    break;
                case "20129":
                    errmes = "没有屏蔽任何应用 ";
                    break;
                // The 202xx codes cover comment messages: missing or foreign comments, an empty
                // comment ID, and author-set restrictions on who may comment.
                case "20201":
                    errmes = "不存在的微博评论 ";
                    break;
                case "20203":
                    errmes = "不是你发布的评论 ";
                    break;
                case "20204":
                    errmes = "评论ID为空 ";
                    break;
                case "20206":
                    errmes = "作者只允许关注用户评论 ";
                    break;
                case "20207":
                    errmes = "作者只允许可信用户评论 ";
                    break;
                case "20401":
                    errmes = "域名不存在 ";
                    break;
                case "20402":
                    // This text is the same as the one for 21104 further down. The returned
                    // message therefore cannot be mapped back to a single code, so callers that
                    // need the code should keep specificCode itself.
                    errmes = "verifier错误 ";
                    break;
                case "20403":
                    errmes = "屏蔽用户列表中存在此uid ";
                    break;
                case "20404":
                    errmes = "屏蔽用户列表中不存在此uid ";
                    break;
                case "20405":
                    errmes = "uid对应用户不是登录用户的好友 ";
                    break;
                case "20406":
                    errmes = "屏蔽用户个数超出上限 ";
                    break;
                case "20407":
                    errmes = "没有合适的uid ";
                    break;
                case "20408":
                    errmes = "从feed屏蔽列表中，处理用户失败 ";
                    break;
                // The 205xx codes cover follow relationships, such as missing users, self-follow,
                // follow limits and blacklist conflicts. 20522 and 20523 sit apart from the run
                // 20501–20513.
                case "20501":
                    errmes = "错误:source_user 或者target_user用户不存在 ";
                    break;
                case "20502":
                    errmes = "必须输入目标用户id或者 screen_name ";
                    break;
                case "20503":
                    errmes = "关系错误，user_id必须是你关注的用户 ";
                    break;
                case "20504":
                    errmes = "你不能关注自己 ";
                    break;
                case "20505":
                    errmes = "加关注请求超过上限 ";
                    break;
                case "20506":
                    errmes = "已经关注此用户 ";
                    break;
                case "20507":
                    errmes = "需要输入验证码 ";
                    break;
                case "20508":
                    errmes = "根据对方的设置，你不能进行此操作 ";
                    break;
                case "20509":
                    errmes = "悄悄关注个数到达上限 ";
                    break;
                case "20510":
                    errmes = "不是悄悄关注人 ";
                    break;
                case "20511":
                    errmes = "已经悄悄关注此用户 ";
                    break;
                case "20512":
                    errmes = "你已经把此用户加入黑名单，加关注前请先解除 ";
                    break;
                case "20513":
                    errmes = "你的关注人数已达上限 ";
                    break;
                case "20522":
                    errmes = "还未关注此用户 ";
                    break;
                case "20523":
                    errmes = "还不是粉丝 ";
                    break;
                // The 206xx codes cover list (group) management. The 10- and 70-character limits
                // quoted in 20601 and 20602 are fixed text, like the post-length limits above.
                case "20601":
                    errmes = "列表名太长，请确保输入的文本不超过10个字符 ";
                    break;
                case "20602":
                    errmes = "列表描叙太长，请确保输入的文本不超过70个字符 ";
                    break;
                case "20603":
                    errmes = "列表不存在 ";
                    break;
                case "20604":
                    errmes = "不是对象所属者 ";
                    break;
                case "20605":
                    errmes = "列表名或描叙不合法 ";
                    break;
                case "20606":
                    errmes = "记录已存在 ";
                    break;
                case "20607":
                    errmes = "错误:数据库错误，请联系系统管理员 ";
                    break;
                case "20608":
                    errmes = "列表名冲突 ";
                    break;
                case "20610":
                    errmes = "目前不支持私有分组 ";
                    break;
                case "20611":
                    errmes = "创建list失败 ";
                    break;
                case "20612":
                    errmes = "目前只支持私有分组 ";
                    break;
                case "20613":
                    errmes = "错误:不能创建更多的列表 ";
                    break;
                case "20614":
                    errmes = "已拥有列表上下，请参考API文档 ";
                    break;
                case "20615":
                    errmes = "成员上线，请参考API文档 ";
                    break;
                case "20616":
                    errmes = "不支持的分组类型 ";
                    break;
                case "20617":
                    errmes = "最大返回300条 ";
                    break;
                case "20618":
                    errmes = "uid 不在列表中 ";
                    break;
                case "20701":
                    errmes = "不能提交相同的标签 ";
                    break;
                case "20702":
                    errmes = "最多两个标签 ";
                    break;
                case "20704":
                    errmes = "您已经收藏了此微博 ";
                    break;
                case "20705":
                    errmes = "此微博不是您的收藏 ";
                    break;
                case "20706":
                    errmes = "操作失败 ";
                    break;
                case "20801":
                    errmes = "trend_name是空值 ";
                    break;
                case "20802":
                    errmes = "trend_id是空值 ";
                    break;
                // 21001 and 21002 return tag messages, and the 211xx codes that follow return
                // account-binding and profile-data messages.
                case "21001":
                    errmes = "标签参数为空 ";
                    break;
                case "21002":
                    errmes = "标签名太长，请确保每个标签名不超过14个字符 ";
                    break;
                case "21103":
                    errmes = "该用户已经绑定手机 ";
                    break;
                case "21104":
                    errmes = "verifier错误 ";
                    break;
                case "21105":
                    errmes = "你的手机号近期频繁绑定过多个帐号，如果想要继续绑定此帐号，请拨打客服电话400 690 0000申请绑定 ";
                    break;
                case "21108":
                    errmes = "原始密码错误 ";
                    break;
                case "21109":
                    errmes = "新密码错误 ";
                    break;
                case "21110":
                    errmes = "此用户暂时没有绑定手机 ";
                    break;
                case "21113":
                    errmes = "教育信息不存在 ";
                    break;
                case "21115":
                    errmes = "职业信息不存在 ";
                    break;
                case "21117":
                    errmes = "此用户没有qq信息 ";
                    break;
                case "21120":
                    errmes = "此用户没有微号信息 ";
                    break;
                case "21121":
                    errmes = "此微号已经存在 ";
                    break;
                // The 213xx block returns authentication and OAuth messages, including bad
                // credentials, token states, signature problems and grant errors. These are the
                // codes a caller would most likely meet when a stored token stops working.
                case "21301":
                    errmes = "认证失败 ";
                    break;
                case "21302":
                    errmes = "用户名或密码不正确 ";
                    break;
                case "21303":
                    errmes = "用户名密码认证超过请求限制 ";
                    break;
                case "21304":
                    errmes = "版本号错误 ";
                    break;
                case "21305":
                    errmes = "缺少必要的参数 ";
                    break;
                case "21306":
                    errmes = "Oauth参数被拒绝 ";
                    break;
                case "21307":
                    errmes = "时间戳不正确 ";
                    break;
                case "21308":
                    errmes = "nonce参数已经被使用 ";
                    break;
                case "21309":
                    errmes = "签名算法不支持 ";
                    break;
                case "21310":
                    errmes = "签名值不合法 ";
                    break;
                case "21311":
                    errmes = "consumer_key不存在 ";
                    break;
                case "21312":
                    errmes = "consumer_key不合法 ";
                    break;
                case "21313":
                    errmes = "consumer_key缺失 ";
                    break;
                case "21314":
                    errmes = "Token已经被使用 ";
                    break;
                case "21315":
                    errmes = "Token已经过期 ";
                    break;
                // 21316 and 21317 return identical text, so the displayed message alone does not
                // tell the two codes apart.
                case "21316":
                    errmes = "Token不合法 ";
                    break;
                case "21317":
                    errmes = "Token不合法 ";
                    break;
                case "21318":
                    errmes = "Pin码认证失败 ";
                    break;
                case "21319":
                    errmes = "授权关系已经被解除 ";
                    break;
                case "21320":
                    errmes = "不支持的协议 ";
                    break;
                case "21321":
                    errmes = "未审核的应用使用人数超过限制 ";
                    break;
                case "21322":
                    errmes = "重定向地址不匹配 ";
                    break;
                case "21323":
                    errmes = "请求不合法 ";
                    break;
                case "21324":
                    errmes = "client_id或client_secret参数无效 ";
                    break;
                case "21325":
                    errmes = "提供的Access Grant是无效的、过期的或已撤销的 ";
                    break;
                case "21326":
                    errmes = "客户端没有权限 ";
                    break;
                // 21327 (token expired) and 21315 (token already expired) are separate cases with
                // different wording. A caller that tests for expiry by comparing message text must
                // check both strings.
                case "21327":
                    errmes = "token过期 ";
                    break;
                case "21328":
                    errmes = "不支持的 GrantType ";
                    break;
                case "21329":
                    errmes = "不支持的 ResponseType ";
                    break;
                case "21330":
                    errmes = "用户或授权服务器拒绝授予数据访问权限 ";
                    break;
                case "21331":
                    errmes = "服务暂时无法访问 ";
                    break;
                case "21332":
                    errmes = "access_token 无效 ";
                    break;
                case "21333":
                    errmes = "禁止使用此认证方式 ";
                    break;
                // 21334 is the last listed code, and its text has no trailing space. Any code
                // numerically above it, or missing from this table, goes to default.
                case "21334":
                    errmes = "帐号状态异常";
                    break;
                // Unknown codes come back as the code string itself rather than as an empty
                // string. For example, ErrorMessage("99999") returns "99999", so the user still
                // sees something identifying the failure.
                default:
                    // specificCode is already a string, so ToString returns the same text. The
                    // call matters only in that it throws when specificCode is null.
                    errmes = specificCode.ToString();
                    break;
            }

            // Always returns non-null text for non-null input, because every branch assigns
            // errmes. Known codes get a Chinese message and unknown codes get the raw code.
            return errmes;
        }
    }
    
}
