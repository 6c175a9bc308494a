-- The tables and columns that the server reads and writes, and the rows it needs to run.
CREATE TABLE users (id INT PRIMARY KEY AUTO_INCREMENT, name VARCHAR(50) NOT NULL, figure VARCHAR(100) NOT NULL DEFAULT '', sex CHAR(1) NOT NULL DEFAULT 'M',
  mission VARCHAR(100) NOT NULL DEFAULT '', rank TINYINT NOT NULL DEFAULT 1, guide TINYINT NOT NULL DEFAULT 0, guide_points INT NOT NULL DEFAULT 0,
  dailyrespect VARCHAR(30) NOT NULL DEFAULT '', respect_left INT NOT NULL DEFAULT 3, respect_received INT NOT NULL DEFAULT 0, respect_given INT NOT NULL DEFAULT 0,
  totalpoints INT NOT NULL DEFAULT 0, credits INT NOT NULL DEFAULT 0, centralid INT NOT NULL DEFAULT 0, ticket_sso VARCHAR(100), ipaddress_last VARCHAR(45));
CREATE TABLE users_bans (userid INT NOT NULL, reason VARCHAR(255) NOT NULL);
CREATE TABLE users_fuserights (userid INT NOT NULL, fuseright VARCHAR(50) NOT NULL);
CREATE TABLE rank_fuserights (minrank TINYINT NOT NULL, fuseright VARCHAR(50) NOT NULL);
CREATE TABLE users_respected (userid INT NOT NULL, respectedid INT NOT NULL);
CREATE TABLE users_effects (userid INT NOT NULL, effect_id INT NOT NULL, effect_timemax INT NOT NULL, effect_timeleft INT NOT NULL DEFAULT 0, effect_activated TINYINT NOT NULL DEFAULT 0);
CREATE TABLE rooms (id INT PRIMARY KEY AUTO_INCREMENT, name VARCHAR(50) NOT NULL DEFAULT '', description VARCHAR(255) NOT NULL DEFAULT '', owner VARCHAR(50) NOT NULL DEFAULT '',
  superusers TINYINT NOT NULL DEFAULT 0, visitors_now INT NOT NULL DEFAULT 0, visitors_max INT NOT NULL DEFAULT 25, tag1 VARCHAR(30) NOT NULL DEFAULT '', tag2 VARCHAR(30) NOT NULL DEFAULT '',
  room_icon VARCHAR(255) NOT NULL DEFAULT '', ccts VARCHAR(255) NOT NULL DEFAULT '', model VARCHAR(30) NOT NULL DEFAULT '');
CREATE TABLE room_rights (roomid INT NOT NULL, userid INT NOT NULL);
CREATE TABLE room_moodlight (roomid INT PRIMARY KEY, enabled TINYINT NOT NULL DEFAULT 0, preset TINYINT NOT NULL DEFAULT 1, background TINYINT NOT NULL DEFAULT 1,
  color VARCHAR(7) NOT NULL DEFAULT '#000000', brightness INT NOT NULL DEFAULT 255);
CREATE TABLE furniture (id INT PRIMARY KEY AUTO_INCREMENT, tid INT NOT NULL, ownerid INT NOT NULL, roomid INT NOT NULL DEFAULT 0, var VARCHAR(255) NOT NULL DEFAULT '');
CREATE TABLE furniture_presents (id INT NOT NULL, itemid INT NOT NULL);
CREATE TABLE catalogue_items (id INT PRIMARY KEY AUTO_INCREMENT, page_id INT NOT NULL, tid INT NOT NULL, price INT NOT NULL);
CREATE TABLE system_recycler (chance INT NOT NULL, rclr_reward INT NOT NULL);
CREATE TABLE system_config (skey VARCHAR(50) PRIMARY KEY, sval VARCHAR(255) NOT NULL);
CREATE TABLE system_strings (stringid VARCHAR(50) PRIMARY KEY, var TEXT NOT NULL);
INSERT INTO system_config (skey, sval) VALUES ('navigator_createroom_maxrooms', '10'), ('welcomemessage_enable', '1');
INSERT INTO system_strings (stringid, var) VALUES ('welcomemessage_text', 'Welcome to the hotel!');
