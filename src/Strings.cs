/*
 * Holds the app's interface text as one static table that maps dotted keys such as "auth.login" to
 * a pair of Chinese and English strings. Callers pass a key and an AppLanguage to Get. Get looks
 * the key up in the private Table and returns one side of the pair. All hands out the same table,
 * read-only, for code that needs to walk every entry. Table is built once by its field initializer
 * and nothing in this class changes it afterward. Entries containing {0} or {1} are
 * composite-format templates, and callers fill them in.
 */
using System.Collections.Generic;
using PelraNex.Services.Storage;

namespace PelraNex;

/// <summary>
/// 全站多語言字典：每個鍵對應中文與英文文案
/// </summary>
internal static class Strings
{
    /// <summary>
    /// Returns the Table instance itself as a read-only interface rather than a copy, so it always
    /// lists the same entries Get reads from. Each value is a named tuple whose first element is
    /// the Chinese text and whose second is the English text. Code that enumerates it sees every
    /// key once, with the pair exactly as written in the initializer.
    /// </summary>
    internal static IReadOnlyDictionary<string, (string Zh, string En)> All => Table;

    /// <summary>查表，沒有該鍵時原樣回傳鍵名</summary>
    public static string Get(string key, AppLanguage language)
    {
        // An unknown key is not an error. The key string itself comes back, so a typo such as
        // "auth.logn" shows up on screen as the raw key instead of throwing. Keys use the
        // dictionary's default string comparer, which is ordinal and case-sensitive, so
        // "Auth.login" also misses and is echoed back. A null key is not caught here, and
        // Dictionary.TryGetValue throws ArgumentNullException for it.
        if (!Table.TryGetValue(key, out var pair)) return key;
        // Only AppLanguage.En selects the English side. Every other value falls through to
        // Chinese, so Chinese is the default for any language that is not English. The result is
        // returned unformatted. For example, Get("auth.resend_in", AppLanguage.En) yields "Resend
        // in {0}s", and a caller passing it to string.Format with 30 gets "Resend in 30s". Entries
        // such as "core.start_failed" end in a colon and a space so that detail text can be
        // appended straight after them.
        return language == AppLanguage.En ? pair.En : pair.Zh;
    }

    /// <summary>
    /// Built with index initializers (["key"] = value), which assign through the dictionary's
    /// indexer rather than calling Add. A key written twice therefore does not throw at startup;
    /// the later entry silently replaces the earlier one. Within each tuple the Chinese text must
    /// come first and the English second, because Get reads pair.Zh and pair.En by position through
    /// those names. "lang.switch" is deliberately crossed: its Chinese side reads "English" and its
    /// English side reads the Chinese language name, so the switch control always shows the
    /// language it would change to.
    /// </summary>
    private static readonly Dictionary<string, (string Zh, string En)> Table = new()
    {
        // 品牌
        ["app.name"] = ("自由連-AI加速器", "Freelink AI Accelerator"),
        ["app.short"] = ("自由連", "Freelink"),
        ["app.tagline"] = ("AI 專線 · 一鍵解鎖", "AI line · one-tap unlock"),
        ["lang.switch"] = ("English", "繁體中文"),

        // 托盤
        ["tray.show"] = ("顯示主視窗", "Show window"),
        ["tray.quit"] = ("結束", "Quit"),

        // 通用
        ["common.save"] = ("儲存", "Save"),
        ["error.network"] = ("網路連線失敗，請稍後再試", "Network error, please try again"),
        ["error.server"] = ("伺服器回應異常", "Unexpected server response"),

        // 登入 / 註冊 / 重設
        ["auth.login_title"] = ("歡迎回來", "Welcome back"),
        ["auth.register_title"] = ("建立帳號", "Create account"),
        ["auth.reset_title"] = ("找回密碼", "Reset password"),
        ["auth.subtitle"] = ("ChatGPT · Claude · Gemini 專屬優化線路，Netflix · Disney+ · YouTube 同步解鎖", "Optimized lines for ChatGPT, Claude and Gemini; Netflix, Disney+ and YouTube unlocked"),
        ["auth.email"] = ("電子信箱", "Email"),
        ["auth.password"] = ("密碼", "Password"),
        ["auth.new_password"] = ("新密碼（至少 6 位）", "New password (6+ characters)"),
        ["auth.captcha"] = ("圖形驗證碼", "Captcha"),
        ["auth.captcha_refresh"] = ("看不清？點擊換一張", "Click to refresh"),
        ["auth.email_code"] = ("信箱驗證碼", "Email code"),
        ["auth.inviter"] = ("邀請碼（選填）", "Invite code (optional)"),
        ["auth.send_code"] = ("發送驗證碼", "Send code"),
        ["auth.resend_in"] = ("{0} 秒後重發", "Resend in {0}s"),
        ["auth.code_sent"] = ("驗證碼已發送，請查收信箱", "Code sent, check your inbox"),
        ["auth.login"] = ("登入", "Log in"),
        ["auth.register"] = ("註冊", "Sign up"),
        ["auth.reset"] = ("重設密碼", "Reset password"),
        ["auth.to_register"] = ("沒有帳號？立即註冊", "No account? Sign up"),
        ["auth.to_login"] = ("已有帳號？返回登入", "Have an account? Log in"),
        ["auth.forgot"] = ("忘記密碼", "Forgot password"),
        ["auth.invalid_email"] = ("請輸入正確的信箱", "Enter a valid email"),
        ["auth.need_password"] = ("請輸入密碼", "Enter your password"),
        ["auth.password_short"] = ("密碼至少 6 位", "Password must be at least 6 characters"),
        ["auth.need_captcha"] = ("請輸入圖形驗證碼", "Enter the captcha"),
        ["auth.need_code"] = ("請輸入信箱驗證碼", "Enter the email code"),
        ["auth.reset_done"] = ("密碼已重設，請用新密碼登入", "Password reset, log in with the new one"),
        ["auth.expired"] = ("登入已失效，請重新登入", "Session expired, please log in again"),
        ["auth.terms"] = ("登入即表示同意服務條款與隱私政策", "By continuing you agree to the Terms and Privacy Policy"),

        // 主介面
        ["tab.home"] = ("首頁", "Home"),
        ["tab.account"] = ("我的", "Account"),
        ["home.badge"] = ("AI 專線", "AI line"),
        ["home.headline"] = ("一鍵解鎖 AI 世界", "Unlock AI in one tap"),
        ["home.headline_on"] = ("已為你解鎖 AI", "AI unlocked for you"),
        ["home.subtitle"] = ("ChatGPT · Claude · Gemini 專屬優化線路，Netflix · Disney+ · YouTube 同步解鎖", "Optimized for ChatGPT, Claude and Gemini; Netflix, Disney+ and YouTube unlocked"),
        ["home.smart_match"] = ("智慧配對", "Smart match"),
        ["home.smart_match_hint"] = ("自動為你選擇最快的 AI 專線", "Picks the fastest AI line for you"),
        ["home.matching"] = ("正在配對最快線路…", "Finding the fastest line…"),
        ["home.matching_short"] = ("智慧配對中", "Matching"),
        ["home.matched"] = ("已為你配對 {0}", "Matched {0} for you"),
        ["home.connected"] = ("已連線", "Connected"),
        ["home.connecting"] = ("連線中…", "Connecting…"),
        ["home.disconnecting"] = ("斷開中…", "Disconnecting…"),
        ["home.disconnected"] = ("未連線", "Not connected"),
        ["home.tap_to_connect"] = ("點擊按鈕，連線 AI 專線", "Tap the button to connect"),
        ["home.connected_hint"] = ("{0} AI 專線 · 原生 IP 已生效", "{0} AI line · native IP active"),
        ["home.download"] = ("下載", "Download"),
        ["home.upload"] = ("上傳", "Upload"),
        ["home.latency"] = ("延遲", "Latency"),
        ["home.services"] = ("解鎖服務", "Unlocked services"),
        ["home.services_on"] = ("已解鎖", "Unlocked"),
        ["home.services_off"] = ("連線後解鎖", "Unlocks when connected"),
        ["home.streaming"] = ("串流", "Streaming"),
        ["home.no_nodes"] = ("暫無可用線路", "No lines available"),
        ["home.no_available_node"] = ("所有線路都無法連通，請稍後再試", "No line is reachable right now, try again later"),
        ["home.core_crashed"] = ("連線已中斷", "Connection lost"),
        ["home.tun_cancelled"] = ("已取消授權，TUN 模式需要管理員權限", "Authorization cancelled: TUN mode needs administrator rights"),

        // 核心錯誤
        ["core.missing"] = ("找不到代理核心：{0}", "Proxy core not found: {0}"),
        ["core.port_busy"] = ("本機埠 {0} 已被佔用，請在「我的」裡更換埠號", "Local port {0} is in use; change it under Account"),
        ["core.start_failed"] = ("核心啟動失敗：", "Core failed to start: "),
        ["core.start_timeout"] = ("核心啟動逾時：", "Core start timed out: "),
        ["core.tun_failed"] = ("TUN 模式啟動失敗：", "TUN mode failed to start: "),
        ["core.config_invalid"] = ("連線設定無效：", "Invalid connection config: "),
        ["core.helper_silent"] = ("TUN 元件沒有回應", "The TUN helper is not responding"),
        ["core.unknown_error"] = ("未知錯誤", "Unknown error"),
        ["core.cannot_start"] = ("無法啟動代理核心", "Cannot start the proxy core"),

        // TUN helper
        ["helper.prompt"] = ("{0} 需要安裝 TUN 元件（僅首次需要授權）", "{0} needs to install its TUN helper (asked only once)"),
        ["helper.install_failed"] = ("安裝 TUN 元件失敗：", "Failed to install the TUN helper: "),
        ["helper.not_started"] = ("TUN 元件已安裝但未能啟動，請重試", "The TUN helper was installed but did not start; please retry"),

        // 節點與方案
        ["node.timeout"] = ("逾時", "Timeout"),
        ["plan.trial"] = ("免費試用", "Free trial"),
        ["plan.pro"] = ("Pro", "Pro"),
        ["plan.expired"] = ("方案已到期", "Plan expired"),
        ["plan.expired_hint"] = ("方案已到期，續費後即可繼續使用", "Your plan expired; renew to keep using CalmeMex"),
        ["plan.expires_on"] = ("到期日 {0}", "Expires {0}"),
        ["plan.days"] = ("天", "days"),
        ["plan.upgrade"] = ("升級 Pro 方案", "Upgrade to Pro"),
        ["plans.title"] = ("方案中心", "Plans"),
        ["plans.empty"] = ("暫無可購買的方案", "No plans available"),
        ["plans.bind_email_first"] = ("購買前請先綁定信箱", "Bind an email before purchasing"),
        ["pay.method"] = ("付款方式", "Payment method"),
        ["pay.stripe"] = ("線上支付", "Pay online"),
        ["pay.wechat"] = ("微信支付", "WeChat Pay"),
        ["pay.alipay"] = ("支付寶", "Alipay"),
        ["pay.card"] = ("信用卡", "Card"),
        ["pay.usdt"] = ("USDT (TRC20)", "USDT (TRC20)"),
        ["pay.coupon"] = ("優惠碼（選填）", "Coupon (optional)"),
        ["pay.now"] = ("立即付款", "Pay now"),
        ["pay.waiting"] = ("等待付款完成…", "Waiting for payment…"),
        ["pay.browser_hint"] = ("已在瀏覽器開啟付款頁面，完成付款後會自動開通", "The payment page opened in your browser; the plan activates once you pay"),
        ["pay.reopen"] = ("重新開啟付款頁面", "Open the payment page again"),
        ["pay.usdt_hint"] = ("請使用 TRC20 網路轉帳準確金額，到帳後自動開通", "Send the exact amount on TRC20; the plan activates on arrival"),
        ["pay.expires_in"] = ("剩餘時間", "Expires in"),
        ["pay.cancel"] = ("取消訂單", "Cancel order"),
        ["pay.cancelled"] = ("訂單已取消", "Order cancelled"),
        ["pay.expired"] = ("付款已逾時，請重新下單", "Payment timed out, please order again"),
        ["pay.success"] = ("付款成功，方案已開通", "Payment received, plan activated"),
        ["orders.package"] = ("方案訂單", "Plan order"),
        ["orders.pending"] = ("待付款", "Pending"),
        ["orders.completed"] = ("已完成", "Completed"),
        ["orders.cancelled"] = ("已取消", "Cancelled"),
        ["orders.empty"] = ("暫無訂單", "No orders yet"),

        // 邀請
        ["invite.headline"] = ("邀請好友，雙方各得時長", "Invite friends, both get free days"),
        ["invite.subtitle"] = ("好友用你的邀請碼註冊並首次連線後，雙方各得獎勵天數，可累加", "When a friend signs up with your code and connects, you both get days — no limit"),
        ["invite.my_code"] = ("我的邀請碼", "My invite code"),
        ["invite.copy_code"] = ("複製", "Copy"),
        ["invite.copy_share"] = ("複製邀請文案", "Copy invite message"),
        ["invite.code_copied"] = ("邀請碼已複製", "Invite code copied"),
        ["invite.share_copied"] = ("邀請文案已複製，快分享給好友吧", "Invite message copied, share it with friends"),
        ["invite.share_text"] = ("加入自由連-AI加速器，一鍵解鎖 ChatGPT、Claude、Netflix，填寫我的邀請碼 {0}，我們各得 {1} 天時長。", "Join Freelink AI Accelerator to unlock ChatGPT, Claude and Netflix. Use my invite code {0} and we both get {1} day(s)."),
        ["invite.count"] = ("已邀請", "Invited"),
        ["invite.days"] = ("獲得天數", "Days earned"),
        ["invite.bind_title"] = ("填寫邀請人的邀請碼", "Enter your inviter's code"),
        ["invite.bind"] = ("綁定", "Bind"),
        ["invite.bound"] = ("邀請碼已綁定", "Invite code bound"),

        // 我的 Tab
        ["account.copy_id"] = ("複製 ID", "Copy ID"),
        ["account.copied"] = ("已複製", "Copied"),
        ["account.plans"] = ("方案中心", "Plans"),
        ["account.orders"] = ("我的訂單", "My orders"),
        ["account.invite"] = ("邀請好友", "Invite friends"),
        ["account.bind_email"] = ("綁定信箱", "Bind email"),
        ["account.change_password"] = ("修改密碼", "Change password"),
        ["account.connection"] = ("連線", "Connection"),
        ["account.tun"] = ("TUN 模式", "TUN mode"),
        ["account.tun_hint"] = ("接管所有應用（含不走系統代理的程式），首次開啟需要管理員授權", "Captures every app, even those ignoring the system proxy; asks for admin rights once"),
        ["account.allow_lan"] = ("允許區域網路連線", "Allow LAN connections"),
        ["account.allow_lan_hint"] = ("讓同一網路的其他裝置使用本機代理埠", "Let devices on your network use this proxy port"),
        ["account.port"] = ("本機代理埠", "Local proxy port"),
        ["account.port_invalid"] = ("埠號需介於 1024–65535", "Port must be 1024–65535"),
        ["account.general"] = ("一般", "General"),
        ["account.language"] = ("語言", "Language"),
        ["account.launch_at_login"] = ("開機自動啟動", "Launch at login"),
        ["account.support"] = ("線上客服", "Support"),
        ["account.check_update"] = ("檢查更新", "Check for updates"),
        ["account.logout"] = ("登出", "Log out"),
        ["bind.hint"] = ("綁定信箱後可用信箱登入、找回密碼，購買方案前需要先綁定", "A bound email lets you log in and reset your password; it is required before purchasing"),
        ["bind.submit"] = ("綁定", "Bind"),
        ["bind.done"] = ("信箱已綁定", "Email bound"),

        // 路由模式 / 地區感知
        ["route.title"] = ("連線模式", "Routing mode"),
        ["route.auto"] = ("自動", "Auto"),
        ["route.global"] = ("全局代理", "Global proxy"),
        ["route.unlock"] = ("AI 與串流解鎖", "AI & streaming unlock"),
        ["route.hint"] = ("全局代理：所有流量經由自由連專線。AI 與串流解鎖：只有 AI 與串流服務走專線，其他直連更快。自動：本地網路位於香港或澳門且能直連 Google 時使用解鎖模式。", "Global: all traffic goes through Freelink. AI & streaming: only AI and streaming use Freelink, the rest goes direct. Auto: unlock mode when Google is reachable directly from Hong Kong or Macau."),
        ["route.not_detected"] = ("尚未偵測網路（需在未連線時偵測）", "Network not detected yet (detected while disconnected)"),
        ["route.google_ok"] = ("可直連 Google", "Google reachable"),
        ["route.google_blocked"] = ("無法直連 Google", "Google blocked"),
        ["route.detect"] = ("重新偵測", "Detect again"),
        ["route.detect_disconnected"] = ("請先斷開連線再偵測", "Disconnect first to detect your network"),
        ["route.reconnecting"] = ("正在以新模式重新連線…", "Reconnecting with the new mode…"),
        ["route.value_global"] = ("全局", "Global"),
        ["route.value_unlock"] = ("解鎖", "Unlock"),
        ["route.global_desc"] = ("所有流量經由自由連專線", "All traffic goes through Freelink"),
        ["route.unlock_desc"] = ("只有 AI 與串流服務走專線，其他直連更快", "Only AI and streaming use Freelink; the rest goes direct"),
        ["route.chosen_auto"] = ("目前依你的網路自動選擇", "Chosen automatically for your network"),
        ["route.chosen_manual"] = ("已手動選擇", "Chosen manually"),
        ["route.use_auto"] = ("恢復自動", "Use automatic"),
        ["route.network"] = ("你的網路", "Your network"),
        ["route.net_region"] = ("地區", "Region"),
        ["route.net_isp"] = ("電信商", "ISP"),
        ["route.net_google"] = ("Google 直連", "Google direct"),
        ["route.reachable"] = ("可用", "Reachable"),
        ["route.unreachable"] = ("不可用", "Unreachable"),
        ["route.not_detected_long"] = ("尚未偵測。請在未連線且未開啟其他 VPN 或代理時重新偵測。", "Not detected yet. Retry while disconnected and with no other VPN or proxy on."),
        ["route.footnote"] = ("自動模式：本地網路位於香港或澳門且能直連 Google 時使用「AI 與串流解鎖」，否則使用「全局代理」。偵測在未連線時進行，看到的是你本地的 IP，不是節點的。連線中切換會自動重新連線。", "Automatic: AI & streaming unlock when Google is reachable directly from Hong Kong or Macau, otherwise global proxy. Detection runs while disconnected, so it sees your own IP, not a node's. Switching while connected reconnects automatically."),

        // 服務解鎖檢測
        ["unlock.title"] = ("服務解鎖檢測", "Service unlock check"),
        ["unlock.local"] = ("檢測本機網路直連能否使用", "Checks your own network, without Freelink"),
        ["unlock.via_calmemex"] = ("目前已連線，經由自由連專線檢測", "Connected: checks through Freelink"),
        ["unlock.start"] = ("開始檢測", "Check"),
        ["unlock.running"] = ("檢測中…", "Checking…"),
        ["unlock.again"] = ("重新檢測", "Check again"),
        ["unlock.summary"] = ("{0} / {1} 項可用", "{0} of {1} available"),
        ["unlock.tested_local"] = ("本機網路", "Your network"),
        ["unlock.tested_calmemex"] = ("自由連專線", "Freelink line"),
        ["unlock.col_service"] = ("服務", "Service"),
        ["unlock.col_status"] = ("狀態", "Status"),
        ["unlock.col_region"] = ("地區", "Region"),
        ["unlock.s_unlocked"] = ("解鎖", "Unlocked"),
        ["unlock.s_partial"] = ("部分", "Partial"),
        ["unlock.s_blocked"] = ("未解鎖", "Blocked"),
        ["unlock.s_failed"] = ("失敗", "Failed"),
        ["unlock.s_unknown"] = ("未知", "Unknown"),
        ["unlock.d_regionunsupported"] = ("地區不支援", "Region not supported"),
        ["unlock.d_apponly"] = ("僅 App 可用", "App only"),
        ["unlock.d_webonly"] = ("僅網頁可用", "Web only"),
        ["unlock.d_originalsonly"] = ("僅自製劇", "Originals only"),
        ["unlock.d_ipblocked"] = ("IP 被封鎖", "IP blocked"),
        ["unlock.d_comingsoon"] = ("該地區即將上線", "Coming soon here"),
        ["unlock.d_homepageonly"] = ("首頁可訪問", "Homepage reachable"),
        ["unlock.d_redirectedtochina"] = ("跳轉到中國大陸", "Redirected to China"),
        ["unlock.d_discontinued"] = ("已停止在該地區營運", "Discontinued here"),
        ["unlock.d_proxydetected"] = ("被識別為代理", "Proxy detected"),
        ["unlock.d_hkmotwonly"] = ("僅限港澳台", "HK/MO/TW only"),
        ["unlock.d_taiwanonly"] = ("僅限台灣", "Taiwan only"),
        ["unlock.d_consentpage"] = ("停在 Cookie 同意頁", "Stuck on consent page"),
        ["unlock.d_captcha"] = ("遇到人機驗證", "Captcha"),
        ["unlock.d_unrecognized"] = ("無法識別", "Unrecognized"),
        ["unlock.d_timeout"] = ("連線逾時", "Timed out"),
        ["unlock.d_networkerror"] = ("網路錯誤", "Network error"),

        // 公告
        ["announce.label"] = ("公告", "Notice"),
        ["announce.ok"] = ("我知道了", "Got it"),
        ["announce.next"] = ("下一則（還有 {0} 則）", "Next ({0} more)"),

        // 首頁服務卡
        ["home.svc_locked"] = ("待連線", "Locked"),
        ["home.svc_no_reply"] = ("無回應", "No reply"),
        ["home.svc_unlocked"] = ("已解鎖", "Unlocked"),
        ["home.ai_hint"] = ("不跳驗證", "No captchas"),
        ["home.stream_hint"] = ("4K 原生", "Native 4K"),

        // 我的
        ["account.title"] = ("個人中心", "Profile"),
        ["account.tag_trial"] = ("免費試用", "Free trial"),
        ["account.tag_expired"] = ("已到期", "Ended"),
        ["account.plan_line_pro"] = ("Pro 剩餘 {0} 天 · {1} 到期", "Pro: {0} days left · ends {1}"),
        ["account.plan_line_trial"] = ("試用剩餘 {0} 天 · {1} 到期", "Trial: {0} days left · ends {1}"),
        ["account.plan_line_expired"] = ("方案已到期，升級或邀請好友即可繼續", "Plan ended: upgrade or invite a friend"),
        ["account.upgrade"] = ("升級 Pro", "Upgrade"),
        ["account.renew"] = ("續費", "Renew"),
        ["account.invite_banner_title"] = ("邀請好友，雙方各得 {0} 天", "Invite a friend, you both get {0} days"),
        ["account.invite_banner_sub"] = ("好友首次連線後自動到帳", "Credited after their first connection"),
        ["account.section_security"] = ("帳戶安全", "Account security"),
        ["account.section_plans"] = ("服務與權益", "Plans & services"),
        ["account.section_connection"] = ("連線設定", "Connection"),
        ["account.section_help"] = ("幫助與偏好", "Help & preferences"),
        ["account.password_sub"] = ("保護帳戶登入安全", "Secure your sign-in"),
        ["account.value_set"] = ("已設定", "Set"),
        ["account.value_bound"] = ("已綁定", "Bound"),
        ["account.value_not_bound"] = ("未綁定", "Not bound"),
        ["account.email_sub"] = ("用於登入與找回帳戶", "For sign-in and recovery"),
        ["account.plans_sub"] = ("免費試用與 Pro 方案", "Free trial and Pro"),
        ["account.orders_sub"] = ("訂閱與付款紀錄", "Subscriptions and payments"),
        ["account.invite_sub"] = ("邀請碼與獎勵紀錄", "Invite code and rewards"),
        ["account.route_sub"] = ("全局或 AI 與串流解鎖，可檢測解鎖", "Global or AI & streaming, with unlock check"),
        ["account.support_sub"] = ("連線、帳戶與訂單幫助", "Connection, account and order help"),
        ["account.online"] = ("線上", "Online"),
        ["account.language_sub"] = ("切換顯示語言", "Display language"),
        ["account.launch_sub"] = ("登入系統後自動開啟自由連", "Open Freelink when you sign in"),
        ["account.update_sub"] = ("目前版本 {0}", "Current version {0}"),
        ["account.port_sub"] = ("系統代理與其他程式使用的埠", "Used by the system proxy and other apps"),

        // 應用更新
        ["update.title"] = ("發現新版本", "New version available"),
        ["update.force_title"] = ("需要更新到新版本", "Update required"),
        ["update.force_hint"] = ("目前版本已停止支援，請更新後繼續使用", "This version is no longer supported, please update"),
        ["update.now"] = ("立即更新", "Update now"),
        ["update.later"] = ("稍後再說", "Later"),
        ["update.quit"] = ("結束程式", "Quit"),
        ["update.latest"] = ("已是最新版本", "You're up to date"),
        ["update.check_failed"] = ("檢查更新失敗，請稍後再試", "Couldn't check for updates"),
    };
}
